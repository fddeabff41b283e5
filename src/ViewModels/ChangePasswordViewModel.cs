/*
 * Validates a new key-storage password and its confirmation as the user types, and applies it
 * through Uapki.ChangePassword when OK is pressed. Each change to either text field reruns
 * CheckPasswords, which sets PasswordCanBeAccepted and the message shown to the user. The
 * constructor runs it once, so the window opens with a message already set. Length limits are read
 * from Uapki.OpenedKeyStorage.Storage on every check.
 */
using System;
using Avalonia.Controls;
using System.Text.Json;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiNet;

namespace UapkiClient.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        private string _newPassword;
        private string _confirmPassword;
        private string _messageString;
        private bool _passwordCanBeAccepted;

        public ChangePasswordViewModel()
        {
            _newPassword = "";
            _confirmPassword = "";
            _messageString = "";
            _passwordCanBeAccepted = false;
            CheckPasswords();
        }

        internal string NewPassword
        {
            get => _newPassword;
            set
            {
                SetProperty(ref _newPassword, value);
                CheckPasswords();
            }
        }

        internal string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                SetProperty(ref _confirmPassword, value);
                CheckPasswords();
            }
        }

        internal string MessageString
        {
            get => _messageString;
            set => SetProperty(ref _messageString, value);
        }

        internal bool PasswordCanBeAccepted
        {
            get => _passwordCanBeAccepted;
            set => SetProperty(ref _passwordCanBeAccepted, value);
        }

        internal void OnCancelButtonClick(Window owner)
        {
            owner.Close();
        }

        internal async void OnOkButtonClick(Window owner)
        {
            // Only non-emptiness and equality are checked again here. On success the confirmation
            // box is awaited before the window closes. On any exception the window stays open so
            // the user can try again.
            if (_newPassword.Length > 0 && _newPassword == _confirmPassword)
            {
                try
                {
                    Uapki.ChangePassword(NewPassword);
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Notification, Resources.ChgPwd_Success, MessaboxType.Notification);
                    owner.Close();
                }
                catch (UapkiException ex)
                {
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
                }
                catch (Exception ex)
                {
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message, MessaboxType.Error);
                }
            }
        }

        private void CheckPasswords()
        {
            uint passwordMinLen = Uapki.OpenedKeyStorage.Storage.PasswordMinLen;
            uint passwordMaxLen = Uapki.OpenedKeyStorage.Storage.PasswordMaxLen;

            // Length is checked before equality, so a password of the wrong length shows the
            // length message even when the two fields also differ. With limits 8 and 32, a
            // five-character entry sets PasswordCanBeAccepted to false and formats
            // ChgPwd_LengthError with 8 and 32.
            if (_newPassword.Length < passwordMinLen || _newPassword.Length > passwordMaxLen)
            {
                PasswordCanBeAccepted = false;
                MessageString = string.Format(Resources.ChgPwd_LengthError, passwordMinLen, passwordMaxLen);
                return;
            }

            if (_newPassword != _confirmPassword)
            {
                PasswordCanBeAccepted = false;
                MessageString = Resources.ChgPwd_MismatchError;
                return;
            }

            PasswordCanBeAccepted = true;
            MessageString = "";
        }
    }
}
