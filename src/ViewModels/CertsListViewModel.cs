/*
 * Backs a certificate list dialog by keeping an unfiltered list of certificate summaries and
 * showing a filtered view of it. The first constructor takes the list from the caller and makes a
 * read-only picker; the second loads it from Uapki and allows editing. Changes to the type filter
 * or the search text run ApplyFilter, which rebuilds Certificates from _allCertificates. Import,
 * search-import, drop and delete call into Uapki and then ReloadCertificates, which refills the
 * list in place and filters it again. Select and Cancel close the owner window, passing either the
 * selected list or an empty one.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UapkiClient.Helpers;
using UapkiClient.Views;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class CertsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Unfiltered source for every filter pass; Certificates holds only the entries that pass
        /// the current filters.
        /// </summary>
        private List<CertificateShortInfo> _allCertificates;
        private ObservableCollection<CertificateShortInfo> _certificates;
        private ObservableCollection<CertificateShortInfo> _selectedCertificates;

        private readonly string _caption;
        private string _searchString;
        private string _selectedFilter;

        private readonly bool _multiselect;
        private readonly bool _readOnly;
        private readonly bool _onStorage;

        /// <summary>
        /// Both flags change only through the SelectedCertificates setter, so they follow
        /// reassignment of that collection, not edits made inside it.
        /// </summary>
        private bool _certSelected;
        private bool _singleCertSelected;

        /// <summary>
        /// Read-only mode keeps a reference to the caller's list rather than a copy. Import,
        /// delete, drop and search-import all return early in this mode, so the list is never
        /// reloaded.
        /// </summary>
        public CertsListViewModel(string caption, List<CertificateShortInfo> certificates, bool multiselect = false)
        {
            CertificateTypes = new ObservableCollection<string>
            {
                Resources.Certs_FilterAll,
                Resources.Certs_FilterUsers,
                Resources.Certs_FilterCa,
                Resources.Certs_FilterTsp,
                Resources.Certs_FilterOcsp,
                Resources.Certs_FilterCmp
            };

            _caption = caption;
            _multiselect = multiselect;
            _readOnly = true;
            _certSelected = false;
            _onStorage = false;
            _searchString = "";
            // Starts on the Users filter, so certificates flagged as CA, TSP, OCSP or CMP are
            // hidden until another type is picked.
            _selectedFilter = Resources.Certs_FilterUsers;
            _allCertificates = certificates;

            _selectedCertificates = new ObservableCollection<CertificateShortInfo>();
            // Only the type filter is applied here because the search text is still empty, which
            // makes MatchesSearch accept everything.
            _certificates = new ObservableCollection<CertificateShortInfo>(_allCertificates.Where(r => MatchesType(r)).ToList());
        }

        public CertsListViewModel(string caption, bool openKeyStorage = false)
        {
            CertificateTypes = new ObservableCollection<string>
            {
                Resources.Certs_FilterAll,
                Resources.Certs_FilterUsers,
                Resources.Certs_FilterCa,
                Resources.Certs_FilterTsp,
                Resources.Certs_FilterOcsp,
                Resources.Certs_FilterCmp
            };

            _caption = caption;
            _multiselect = true;
            _readOnly = false;
            _certSelected = false;
            _onStorage = openKeyStorage;
            _searchString = "";
            _selectedFilter = Resources.Certs_FilterUsers;
            // The same openKeyStorage flag is kept in _onStorage, so later imports, deletes and
            // reloads use the same source as this first load.
            _allCertificates = Uapki.GetCertsShortInfoList(openKeyStorage);
            _selectedCertificates = new ObservableCollection<CertificateShortInfo>();
            _certificates = new ObservableCollection<CertificateShortInfo>(_allCertificates.Where(f => MatchesType(f)).ToList());
        }

        internal bool Multiselect => _multiselect;
        /// <summary>
        /// These flags only read the mode fields set by the constructors; the search-import button
        /// also needs a key storage to have been opened for this list.
        /// </summary>
        internal bool ShowTypeFilter => !_readOnly;
        internal bool AllowDragDrop => !_readOnly;
        internal bool SelectButtonVisible => _readOnly;
        internal bool DeleteImportButtonsVisible => !_readOnly;
        internal bool SearchImportButtonVisible => !_readOnly && _onStorage;
        internal string Caption => _caption;
        internal ObservableCollection<string> CertificateTypes { get; }

        internal string SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same
                // filter again does not filter again.
                if (SetProperty(ref _selectedFilter, value))
                    ApplyFilter();
            }
        }
        internal string SearchString
        {
            get => _searchString;
            set
            {
                if (SetProperty(ref _searchString, value))
                    ApplyFilter();
            }
        }

        public ObservableCollection<CertificateShortInfo> Certificates
        {
            get => _certificates;
            set => SetProperty(ref _certificates, value);
        }
        /// <summary>
        /// Gives the first item of the selection, or null when nothing is selected; View and Export
        /// act only on this item.
        /// </summary>
        internal CertificateShortInfo SelectedCertificate => _selectedCertificates.FirstOrDefault();
        internal ObservableCollection<CertificateShortInfo> SelectedCertificates
        {
            get => _selectedCertificates;

            set
            {
                // The bound control has to replace the whole collection for these updates to run.
                // With two items selected, CertSelected becomes true and SingleCertSelected
                // becomes false.
                if (SetProperty(ref _selectedCertificates, value))
                {
                    OnPropertyChanged("SelectedCertificate");
                    CertSelected = _selectedCertificates.Count > 0;
                    SingleCertSelected = _selectedCertificates.Count == 1;
                }
            }
        }

        internal bool CertSelected
        {
            get => _certSelected;
            set => SetProperty(ref _certSelected, value);
        }
        internal bool SingleCertSelected
        {
            get => _singleCertSelected;
            set => SetProperty(ref _singleCertSelected, value);
        }


        internal List<UapkiNet.Uapki.CertificateShortInfo> GetSelectedList()
        {
            return _selectedCertificates.ToList();
        }

        private bool MatchesSearch(UapkiNet.Uapki.CertificateShortInfo c)
        {
            // An empty or whitespace-only search matches every certificate.
            if (string.IsNullOrWhiteSpace(_searchString))
                return true;

            // A match is a case-insensitive substring in any of these fields, and null fields
            // count as no match. For example, "ab" matches a CN of "ABC Ltd".
            return (c.Subject.CN?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false) ||
                   (c.Subject.O?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false) ||
                   (c.Subject.OI?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false) ||
                   (c.Subject.SERIALNUMBER?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false) ||
                   (c.SerialNumber?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false) ||
                   (c.SubjectKeyIdentifier?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false);
        }

        private bool MatchesType(UapkiNet.Uapki.CertificateShortInfo c)
        {
            // The filter is chosen by comparing its text with the resource strings, so
            // SelectedFilter must be one of the CertificateTypes entries. Any other value falls
            // through to the final line and matches everything.
            if (_selectedFilter == Resources.Certs_FilterAll)
                return true;
            
            if (_selectedFilter == Resources.Certs_FilterCa)
                return c.IsCa ?? false;
            
            if (_selectedFilter == Resources.Certs_FilterOcsp)
                return c.IsOcsp ?? false;
            
            if (_selectedFilter == Resources.Certs_FilterTsp)
                return c.IsTsp ?? false;
            
            if (_selectedFilter == Resources.Certs_FilterCmp)
                return c.IsCmp ?? false;

            if (_selectedFilter == Resources.Certs_FilterUsers)
            {
                // A null flag counts as false. A certificate with IsCa null and all other flags
                // false is a user certificate; one with IsTsp true is not.
                return !c.IsCa.GetValueOrDefault() &&
                    !c.IsOcsp.GetValueOrDefault() &&
                    !c.IsTsp.GetValueOrDefault() &&
                    !c.IsCmp.GetValueOrDefault();
            }

            return true;
        }

        private void ApplyFilter()
        {
            // Type and search filters are combined with AND. Building a new collection makes the
            // Certificates setter raise a change, and the current selection is left as it was.
            var query = _allCertificates.Where(c => MatchesType(c) && MatchesSearch(c));
            Certificates = new ObservableCollection<CertificateShortInfo>(query);
        }

        private void ReloadCertificates()
        {
            // The list is refilled in place, not replaced, so the field keeps pointing to the same
            // list object.
            _allCertificates.Clear();
            _allCertificates.AddRange(Uapki.GetCertsShortInfoList(_onStorage));
            ApplyFilter();
        }

        internal void OnCancelButtonClick(Window owner)
        {
            // Cancel returns an empty list, not null, so callers can check Count the same way for
            // both buttons.
            dialogResult = new List<CertificateShortInfo>();
            owner.Close(dialogResult);
        }

        internal void OnSelectButtonClick(Window owner)
        {
            List<CertificateShortInfo> r = GetSelectedList();
            dialogResult = r;
            owner.Close(r);
        }

        internal async Task OnViewButtonClick(Window owner)
        {
            // Only the first selected certificate is shown, even when several are selected.
            CertificateShortInfo? cert = SelectedCertificate;
            if (cert == null)
                return;

            var window = new CertificateDetailsWindow
            {
                DataContext = new CertificateDetailsViewModel(Uapki.GetCertInfo(cert.CertId)),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // The details window copies the owner's Topmost so that it is not hidden behind a
            // topmost owner.
            window.Topmost = owner.Topmost;
            await window.ShowDialog(owner);
        }

        internal async Task OnImportButtonClick(Window owner)
        {
            if (_readOnly)
                return;

            var filePicker = owner.StorageProvider;

            var options = new FilePickerOpenOptions
            {
                AllowMultiple = true,
                Title = Resources.Certs_DlgSelectTitle,
                FileTypeFilter = new List<FilePickerFileType>
                {
                    new FilePickerFileType(Resources.Certs_DlgCertFilesFilter)
                    {
                        Patterns = new[] { "*.cer", "*.crt", "*.p7b" }
                    }
                }
            };
            var result = await filePicker.OpenFilePickerAsync(options);

            if (result == null || result.Count == 0) return;

            // Each file is imported inside its own try block. A failure shows a message and the
            // loop moves on to the next file.
            foreach (var f in result)
            {
                string? path = f.Path.LocalPath;
                if (File.Exists(path))
                {
                    try
                    {
                        // The extension check is case-sensitive: only files ending in lower-case
                        // ".p7b" go through the bundle import, and every other file is imported as
                        // a single certificate.
                        if (new FileInfo(path).Extension == ".p7b")
                        {
                            Uapki.ImportCertBundle(File.ReadAllBytes(path), _onStorage, true);
                        }
                        else
                        {
                            Uapki.ImportCert(File.ReadAllBytes(path), _onStorage, true);
                        }
                    }
                    catch (UapkiException e)
                    {
                        await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, e.Message, MessaboxType.Error);
                    }
                    catch (Exception e)
                    {
                        await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
                    }
                }
            }
            // The list is reloaded once after all files, whether or not any file failed.
            ReloadCertificates();
        }

        internal async Task OnSearchImportButtonClick(Window owner)
        {
            if (_readOnly)
                return;

            // Without an opened key storage that has keys there is nothing to search for, so the
            // method does nothing.
            if (Uapki.OpenedKeyStorage?.Storage.Keys == null)
                return;

            // Only keys that have no certificates attached are searched for over the network.
            var keys = Uapki.OpenedKeyStorage.Storage.Keys.Where(k => k.Certs == null || k.Certs.Count == 0).ToList();

            int imported = 0;

            // The network search runs only when the user configuration is not offline and has CMP
            // search enabled. Each key is searched by its Id and, when present, by its KeyId2.
            if (!ConfigHelper.UserConfig.Offline && ConfigHelper.UserConfig.SearchCertsByCmp && keys != null)
            {
                foreach (var k in keys)
                {
                    var ids = new List<string> { k.Id };
                    if (k.KeyId2 != null)
                        ids.Add(k.KeyId2);

                    imported += await CertSearchHelper.SearchAndImport(ids);
                }
            }

            // Unlike the network search, this list takes ids from every key, including keys that
            // already have certificates.
            List<string> allKeyIds = new List<string>();
            foreach (var k in Uapki.OpenedKeyStorage!.Storage.Keys!)
            {
                allKeyIds.Add(k.Id);
                if (k.KeyId2 != null)
                    allKeyIds.Add(k.KeyId2);
            }
            
            if (_onStorage)
            {
                // The ids are passed to Uapki.GetCerts with false as the first argument, and each
                // certificate it returns is fetched and imported into the same storage.
                var missingCerts = Uapki.GetCerts(false, allKeyIds);
                foreach (var cert in missingCerts)
                {
                    try
                    {
                        byte[] data = Uapki.GetCert(cert);
                        if (data != null)
                            Uapki.ImportCert(data, _onStorage, true);
                    }
                    catch
                    {
                    }
                }
            }

            ReloadCertificates();
        }

        internal async Task OnExportButtonClick(Window owner)
        {
            CertificateShortInfo? cert = SelectedCertificate;

            if (cert == null)
                return;

            // Only the first selected certificate is exported, and it is saved with the single
            // file type offered.
            var filePicker = owner.StorageProvider;
            var options = new FilePickerSaveOptions
            {
                Title = Resources.Certs_DlgExportTitle,
                FileTypeChoices = new List<FilePickerFileType>
                {
                    new FilePickerFileType(Resources.Certs_DlgCertFileFilter)
                    {
                        Patterns = new[] { "*.cer" }
                    }
                }
            };
            var file = await filePicker!.SaveFilePickerAsync(options);

            // A closed or cancelled save dialog returns null, and nothing is written.
            if (file == null)
                return;

            try
            {
                // If Uapki returns no bytes, an exception is thrown here so that the catch below
                // shows its message as an error.
                byte[] crtData = Uapki.GetCert(cert.CertId) ?? throw new InvalidOperationException("Сертифікат не знайдено в кеші");
                File.WriteAllBytes(file.Path!.LocalPath, crtData);
            }
            catch (Exception e)
            {
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
            }
        }

        internal async Task OnDeleteButtonClick(Window owner)
        {
            if (_readOnly)
                return;

            // All selected certificates are removed before one reload. If a removal fails partway,
            // the reload is skipped and only the error is shown.
            if (SelectedCertificates.Count > 0)
            {
                try
                {
                    foreach (var info in SelectedCertificates)
                        Uapki.RemoveCert(info.CertId, _onStorage, true);
                    
                    this.ReloadCertificates();
                    // After a delete, the first visible certificate becomes the selection; an
                    // empty list gives an empty selection. Assigning the collection runs its
                    // setter, which updates CertSelected and SingleCertSelected.
                    SelectedCertificates = Certificates.Count > 0 ? new ObservableCollection<CertificateShortInfo>() { Certificates[0] } : new ObservableCollection<CertificateShortInfo>();
                }
                catch (UapkiException e)
                {
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, e.Message, MessaboxType.Error);
                }
                catch (Exception e)
                {
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
                }
            }
        }

        /// <summary>
        /// Assigning dropped files imports them through the same .p7b-or-single-certificate path
        /// used by the import button. The import runs only when the value differs from the previous
        /// one and the list is editable.
        /// </summary>
        internal IEnumerable<IStorageItem> DroppedFiles
        {
            get => _droppedFiles;
            set
            {
                if (SetProperty(ref _droppedFiles, value))
                {
                    if (_readOnly || value == null)
                        return;

                    foreach (var f in value)
                    {
                        // Items with no local path give null, and File.Exists returns false for
                        // null, so such items are skipped.
                        string? path = f.TryGetLocalPath();
                        if (File.Exists(path))
                        {
                            try
                            {
                                if (new FileInfo(path).Extension == ".p7b")
                                    Uapki.ImportCertBundle(File.ReadAllBytes(path), this._onStorage, true);
                                else
                                    Uapki.ImportCert(File.ReadAllBytes(path), this._onStorage, true);
                            }
                            catch (UapkiException e)
                            {
                                // There is no window to hand in here, so the message box is shown
                                // with a null owner.
                                Dialogs.ShowWindowMessageBox(null, Resources.Msg_CryptoLibError, e.Message, MessaboxType.Error);
                            }
                            catch (Exception e)
                            {
                                Dialogs.ShowWindowMessageBox(null, Resources.Msg_Error, e.Message, MessaboxType.Error);
                            }
                        }
                    }

                    // The list is reloaded once after all dropped files, so files that did import
                    // still appear even if others failed.
                    this.ReloadCertificates();
                }
            }
        }

        private IEnumerable<IStorageItem>? _droppedFiles;
    }
}
