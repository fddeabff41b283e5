/*
 * Holds the choice between a listed storage and a key file. Picking one clears the other, and OK
 * is enabled once either is set. The list comes from the library when the dialog opens and on
 * refresh; a failure empties it and puts the error in the status line. OK closes any storage the
 * library has open, opens the chosen one with the password and closes the dialog with true. On
 * errors the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using UapkiClient.Helpers;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    /// <summary>
    /// View model for the storage dialog: a token from the list, or a key file, and its password.
    /// The dialog closes with true once the library has opened the storage.
    /// </summary>
    public class OpenStorageViewModel : BaseViewModel
    {
        private readonly bool _rw;
        /// <summary>
        /// Switches the file button to a save picker and lets OK create a key file that does not
        /// exist yet.
        /// </summary>
        private readonly bool _genkey;
        private ObservableCollection<StorageEntry> _storages = [];
        private StorageEntry? _selectedStorage;
        /// <summary>
        /// Set only by the file button. A chosen key file wins over the selected storage.
        /// </summary>
        private string? _keyFile;
        private string _password = "";
        private string _statusText = "";

        public OpenStorageViewModel(bool rw, bool genkey)
        {
            _rw = rw;
            _genkey = genkey;
            LoadStorages();
        }

        public ObservableCollection<StorageEntry> Storages
        {
            get => _storages;
            set => SetProperty(ref _storages, value);
        }

        public StorageEntry? SelectedStorage
        {
            get => _selectedStorage;
            set
            {
                // Clearing the selection (null) keeps any key file. Selecting a storage drops the
                // key file and shows the storage's name.
                if (SetProperty(ref _selectedStorage, value) && value != null)
                {
                    _keyFile = null;
                    StatusText = value.Name;
                }
                // Raised on every set, since either choice can change whether OK is allowed.
                OnPropertyChanged(nameof(IsOkEnabled));
            }
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        public bool IsOkEnabled => _selectedStorage != null || _keyFile != null;

        private void LoadStorages()
        {
            try
            {
                // The whole collection is replaced, so the property setter announces the change.
                Storages = new(Uapki.GetStorages());
            }
            catch (UapkiException e)
            {
                // On a library failure the list is emptied and the status line shows the error.
                Storages = [];
                StatusText = e.Message;
            }
        }

        public void OnRefreshButtonClick(Window owner)
        {
            // Cleared first so the old selection does not refer into the list that is about to be
            // replaced.
            SelectedStorage = null;
            LoadStorages();
        }

        /// <summary>
        /// Picks a key file to open; when generating keys, a new file to create or an existing one
        /// to add the keys to.
        /// </summary>
        public async Task OnFileButtonClick(Window owner)
        {
            var filter = new List<FilePickerFileType>
            {
                new(Resources.Dlg_KeyFilesFilter) { Patterns = ["*.dat"] },
                FilePickerFileTypes.All,
            };
            string? path;
            if (_genkey)
            {
                // With no overwrite prompt, an existing file can be chosen; OK then opens it
                // instead of creating it.
                var file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = Resources.Dlg_KeyFile,
                    FileTypeChoices = filter,
                    DefaultExtension = "dat",
                    ShowOverwritePrompt = false,
                });
                path = file?.TryGetLocalPath();
            }
            else
            {
                var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = Resources.Dlg_KeyFile,
                    AllowMultiple = false,
                    FileTypeFilter = filter,
                });
                path = files.Count > 0 ? files[0].TryGetLocalPath() : null;
            }
            if (path == null)
                return;
            // Setting SelectedStorage to null does not clear _keyFile, which is set right after.
            SelectedStorage = null;
            _keyFile = path;
            StatusText = path;
            // Needed because _keyFile is a plain field with no change notice of its own.
            OnPropertyChanged(nameof(IsOkEnabled));
        }

        public async Task OnOkButtonClick(Window owner)
        {
            // The key file takes precedence. Nothing happens when neither is chosen.
            string? path = _keyFile ?? _selectedStorage?.Path;
            if (path == null)
                return;
            try
            {
                // Closes any open storage first, so only one is open at a time.
                Uapki.CloseStorage();
                // Creation is requested only in generate mode for a path not on disk, such as a
                // new name from the save picker. An existing file is opened instead.
                Uapki.OpenStorage(path, Password, _rw, _genkey && !File.Exists(path));
                // Set only after OpenStorage returns. The close argument reports the same success.
                dialogResult = true;
                owner.Close(true);
            }
            catch (UapkiException e)
            {
                // A wrong password or a corrupted storage gets a fixed message instead of the
                // library's text. The dialog stays open for another try.
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError,
                    e.IsWrongPassword ? Resources.Msg_WrongPasswordOrCorrupted : e.Message, MessaboxType.Error);
            }
            catch (Exception e)
            {
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
            }
        }

        public void OnCancelButtonClick(Window owner)
        {
            dialogResult = false;
            owner.Close(false);
        }
    }
}
