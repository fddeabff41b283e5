/*
 * Backs a key list window that either shows the keys of the opened storage so one can be deleted,
 * or lets the user pick one and return it. The mode is fixed at construction, and the constructor
 * loads the keys through ReadKeys and preselects the first one. The primary button acts by mode:
 * select mode closes the window with the chosen key as its result, while view mode asks for
 * confirmation, deletes the key through the library and reloads the list.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using UapkiClient.Helpers;
using UapkiNet;
using UapkiClient.ViewModels.Actions;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class KeysViewModel : BaseViewModel
    {
        private ObservableCollection<Key> _keys;
        private Key? _selectedKey;
        private readonly KeysWindowMode _mode;

        /// <summary>
        /// Without an argument the window opens in view mode.
        /// </summary>
        public KeysViewModel() : this(KeysWindowMode.View)
        {

        }

        public KeysViewModel(KeysWindowMode mode)
        {
            _mode = mode;
            _keys = ReadKeys();
            if (_keys.Count > 0)
            {
                // The first key is preselected so Select works without a click; with an empty list
                // SelectedKey stays null.
                _selectedKey = _keys[0];
            }
        }

        /// <summary>
        /// Asks the library to refresh the opened storage's keys, then copies them into a new
        /// collection; a null key list or any exception yields an empty collection, so callers
        /// never receive null.
        /// </summary>
        private static ObservableCollection<Key> ReadKeys()
        {
            ObservableCollection<Key> items = new ObservableCollection<Key>();

            try
            {
                UapkiNet.Uapki.UpdateKeysInOpenedStorage(true);
                if (OpenedKeyStorage.Storage.Keys != null)
                {
                    items = new ObservableCollection<Key>(OpenedKeyStorage.Storage.Keys);
                }
                else
                {
                    items = new ObservableCollection<Key>();
                }
            }
            catch (Exception)
            {
            }

            return items;
        }

        internal ObservableCollection<Key> Keys
        {
            get => _keys;
            set => SetProperty(ref _keys, value);
        }

        internal Key? SelectedKey
        {
            get => _selectedKey;
            set => SetProperty(ref _selectedKey, value);
        }

        public bool IsViewMode => _mode == KeysWindowMode.View;
        public bool IsSelectMode => _mode == KeysWindowMode.Select;

        public string WindowTitle => _mode == KeysWindowMode.View
            ? Resources.KeysWindow_TitleView
            : Resources.KeysWindow_TitleSelect;

        public string PrimaryButtonText => _mode == KeysWindowMode.View
            ? Resources.KeysWindow_BtnDestroy
            : Resources.KeysWindow_BtnSelect;

        internal void OnCancelButtonClick(Window window)
        {
            // Closing with null tells the caller that no key was chosen.
            window.Close(null);
        }

        internal async void OnPrimaryButtonClick(Window window)
        {
            if (_mode == KeysWindowMode.Select)
            {
                OnSelectButtonClick(window);
            }
            else
            {
                // The awaited flow catches its own exceptions and reports them in message boxes.
                await OnRemoveButtonClickAsync(window);
            }
        }

        private void OnSelectButtonClick(Window window)
        {
            // With nothing selected the window stays open.
            if (SelectedKey is null) return;
            window.Close(SelectedKey);
        }

        private async Task OnRemoveButtonClickAsync(Window window)
        {
            try
            {
                if (SelectedKey is not null &&
                    await Dialogs.ShowWindowMessageBoxYesNo(window, Resources.KeysWindow_TitleView, Resources.KeysWindow_ConfirmDelete))
                {
                    UapkiNet.Uapki.DeleteKey(SelectedKey);

                    // The list is reloaded from storage and assigned through the property so bound
                    // views are notified of the new collection.
                    Keys = ReadKeys();
                }
            }
            catch (UapkiException ex)
            {
                // Library errors get the crypto-library title; any other exception falls to the
                // generic error box below.
                await Dialogs.ShowWindowMessageBox(window, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
            }
            catch (Exception ex)
            {
                await Dialogs.ShowWindowMessageBox(window, Resources.Msg_Error, ex.Message, MessaboxType.Error);
            }
        }
    }
}
