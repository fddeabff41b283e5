/*
 * Manages the list of CRLs held by Uapki. It loads them all at construction, opens a details
 * window for the selected one, imports files chosen in a picker or dropped on the window, and
 * removes the selected CRL. After every import or removal, the whole Crls collection is replaced
 * with a fresh GetAllCrls result rather than edited in place. SelectedCrl drives ButtonsEnabled,
 * so anything bound to that flag follows the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using UapkiClient;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class CrlsListViewModel : BaseViewModel
    {
        private ObservableCollection<CrlInfo> _crls;
        private CrlInfo? _selectedCrl;
        private ObservableCollection<CrlInfo> _selectedCrls;
        private bool _buttonsEnabled;

        public CrlsListViewModel()
        {
            _crls = new ObservableCollection<CrlInfo>(Uapki.GetAllCrls(true));
            _selectedCrl = null;
            _selectedCrls = new ObservableCollection<CrlInfo>();
            _buttonsEnabled = false;
        }

        internal ObservableCollection<CrlInfo> Crls
        {
            get => _crls;
            set => SetProperty(ref _crls, value);
        }

        internal CrlInfo? SelectedCrl
        {
            get => _selectedCrl;
            set
            {
                SetProperty(ref _selectedCrl, value);
                // Recomputed on every assignment, including the one made after a deletion, so
                // clearing the selection also turns ButtonsEnabled off.
                ButtonsEnabled = (_selectedCrl is not null);
            }
        }

        internal bool ButtonsEnabled
        {
            get => _buttonsEnabled;
            set => SetProperty(ref _buttonsEnabled, value);
        }

        internal void OnCancelButtonClick(Window owner)
        {
            owner.Close();
        }

        internal async Task OnViewButtonClick(Window owner)
        {
            if (_selectedCrl is not null)
            {
                // The details window is shown modally and copies the owner's Topmost flag, so it
                // is not left behind a topmost owner.
                var dialog = new Views.CrlDetailsWindow
                {
                    DataContext = new CrlDetailsViewModel(_selectedCrl),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                dialog.Topmost = owner.Topmost;
                await dialog.ShowDialog(owner);
            }
        }

        internal async Task OnImportButtonClick(Window owner)
        {
            var filePickerOptions = new FilePickerOpenOptions
            {
                Title = Resources.Dlg_SelectCrls,
                AllowMultiple = true,
                FileTypeFilter = new List<FilePickerFileType> { new(Resources.Dlg_CrlFilesFilter) { Patterns = ["*.crl"] } }
            };

            var files = await owner.StorageProvider.OpenFilePickerAsync(filePickerOptions);

            if (files is not null && files.Count > 0)
            {
                // Each file is imported on its own. A failure shows a message box for that file
                // and the loop moves on to the next one, and paths that no longer exist on disk
                // are skipped without a message.
                foreach (var file in files)
                {
                    var filePath = file.Path.LocalPath;
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            Uapki.ImportCrl(File.ReadAllBytes(filePath), true);
                        }
                        catch (UapkiException ex)
                        {
                            await Helpers.Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
                        }
                        catch (Exception ex)
                        {
                            await Helpers.Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message, MessaboxType.Error);
                        }
                    }
                }
                // The list is reloaded once after the whole batch, so CRLs that did import appear
                // even when some other files failed.
                Crls = new ObservableCollection<CrlInfo>(Uapki.GetAllCrls(true));
            }
        }

        internal async Task OnDeleteButtonClick(Window owner)
        {
            try
            {
                if (_selectedCrl is not null)
                {
                    Uapki.RemoveCrl(_selectedCrl.CrlId, true);
                    Crls = new ObservableCollection<CrlInfo>(Uapki.GetAllCrls(true));
                    // After removal the first remaining CRL becomes selected, or none when the
                    // list is empty. Assigning through the property keeps ButtonsEnabled in step.
                    SelectedCrl = _crls.Count > 0 ? _crls[0] : null;
                }
            }
            catch (UapkiException ex)
            {
                await Helpers.Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
            }
            catch (Exception ex)
            {
                await Helpers.Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message, MessaboxType.Error);
            }
        }

        internal IEnumerable<IStorageItem>? DroppedFiles
        {
            get => _droppedFiles;
            set
            {
                // Files are processed only when the assigned sequence differs from the previous
                // one and is not null.
                if (SetProperty(ref _droppedFiles, value) && (value is not null))
                {
                    foreach (var file in value)
                    {
                        // Items with no local path give null, and File.Exists returns false for
                        // null, so such items are skipped.
                        var filePath = file.TryGetLocalPath();
                        if (File.Exists(filePath))
                        {
                            try
                            {
                                Uapki.ImportCrl(File.ReadAllBytes(filePath), true);
                                // Here the list is reloaded after each successful import. Error
                                // boxes are shown with no owner window and are not awaited, since
                                // a property setter cannot await.
                                Crls = new ObservableCollection<CrlInfo>(Uapki.GetAllCrls(true));
                            }
                            catch (UapkiException ex)
                            {
                                Helpers.Dialogs.ShowWindowMessageBox(null, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
                            }
                            catch (Exception ex)
                            {
                                Helpers.Dialogs.ShowWindowMessageBox(null, Resources.Msg_Error, ex.Message, MessaboxType.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backing field for DroppedFiles. It keeps the last assigned sequence so that SetProperty
        /// can tell whether a new one arrived.
        /// </summary>
        private IEnumerable<IStorageItem>? _droppedFiles;
    }
}
