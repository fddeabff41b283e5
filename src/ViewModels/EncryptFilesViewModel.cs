/*
 * Holds the state behind a file-encryption dialog: a list of files gathered from a picker or by
 * drag and drop, the chosen algorithm pair, and an OK-button flag. The flag tracks whether the
 * list is non-empty through a CollectionChanged handler, and the Files setter moves that handler
 * whenever the collection is replaced. Adding paths skips files that do not exist and exact
 * duplicate full paths. Encryption asks for recipient certificates, encrypts each file that still
 * exists with the selected algorithm and KDF identifiers, writes the result beside the source, and
 * reports the count or the error in a message box.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class EncryptFilesViewModel : BaseViewModel
    {
        /// <summary>
        /// Pairs a user-visible name with the algorithm OID and KDF OID that are passed together to
        /// Encrypt.
        /// </summary>
        public class EncryptAlgoItem
        {
            public string DisplayName { get; }
            public string Oid { get; }
            public string KdfOid { get; }

            public EncryptAlgoItem(string displayName, string oid, string kdfOid)
            {
                DisplayName = displayName;
                Oid = oid;
                KdfOid = kdfOid;
            }
        }

        private ObservableCollection<FileEntryViewModel> _files;
        private FileEntryViewModel? _selectedFile;
        private EncryptAlgoItem _selectedEncryptAlgo;
        private IEnumerable<IStorageItem>? _droppedFiles;
        private bool _buttonOkEnabled;

        /// <summary>
        /// These are instance fields so the constructor can put the same objects in EncryptAlgos
        /// and use one as the default, which keeps the selection reference-equal to a list item.
        /// </summary>
        private readonly EncryptAlgoItem AlgoKalyna = new(Resources.Encrypt_AlgoKalyna, "1.2.804.2.1.1.1.1.1.3.3.2", "1.2.804.2.1.1.1.1.3.7");
        private readonly EncryptAlgoItem AlgoGost = new(Resources.Encrypt_AlgoGost, "1.2.804.2.1.1.1.1.1.1.3", "1.2.804.2.1.1.1.1.3.4");

        public EncryptFilesViewModel()
        {
            EncryptAlgos = [
                AlgoKalyna,
                AlgoGost
            ];
            _files = [];
            // Subscribing here keeps ButtonOkEnabled in step with Add, Remove and Clear on the
            // initial collection.
            _files.CollectionChanged += Files_CollectionChanged;
            _buttonOkEnabled = false;
            // Defaults to the first list entry, so encryption has an algorithm pair even if the
            // user never changes the selection.
            _selectedEncryptAlgo = AlgoKalyna;
        }

        internal ObservableCollection<EncryptAlgoItem> EncryptAlgos { get; }

        internal EncryptAlgoItem SelectedEncryptAlgo {
            get => _selectedEncryptAlgo;
            set => SetProperty(ref _selectedEncryptAlgo, value);
        }

        internal FileEntryViewModel? SelectedFile {
            get => _selectedFile;
            set => SetProperty(ref _selectedFile, value);
        }

        internal ObservableCollection<FileEntryViewModel> Files {
            get => _files;
            // Unhooks the old collection first so it no longer drives ButtonOkEnabled, then hooks
            // the new one and recomputes the flag from its count. Assigning the same instance
            // returns early, so the handlers that reassign Files after editing it in place do not
            // subscribe twice.
            set {
                if (_files == value) return;
                if (_files != null)
                    _files.CollectionChanged -= Files_CollectionChanged;
                if (SetProperty(ref _files, value))
                {
                    if (_files != null)
                        _files.CollectionChanged += Files_CollectionChanged;
                    if (_files != null)
                        ButtonOkEnabled = _files.Count > 0;
                    else
                        ButtonOkEnabled = false;
                }
            }
        }

        internal bool ButtonOkEnabled {
            get => _buttonOkEnabled;
            set => SetProperty(ref _buttonOkEnabled, value);
        }

        /// <summary>
        /// Runs on every change, including Clear, so the flag also turns off when the last file
        /// goes.
        /// </summary>
        private void Files_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ButtonOkEnabled = _files.Count > 0;
        }

        internal async Task OnAddFileButtonClick(Window window)
        {
            // Entries are added to the current collection in place. The final reassignment passes
            // the same instance and returns early, so CollectionChanged is what updates the
            // button.
            ObservableCollection<FileEntryViewModel> fileEntryViewModels = Files;
            var topLevel = TopLevel.GetTopLevel(window);
            var files = await topLevel!.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = Resources.Dlg_SelectFilesToEncrypt,
                    AllowMultiple = true,
                    FileTypeFilter = [
                        FilePickerFileTypes.All,
                    ],
                }
            );
            if (files is not null)
            {
                // String equality on full paths is ordinal and case-sensitive, so picking the same
                // file twice leaves one entry.
                foreach (string fileName in files.Select(f => f.Path.LocalPath))
                {
                    if (File.Exists(fileName) && !CheckFileDuplicate(fileName, fileEntryViewModels))
                    {
                        fileEntryViewModels.Add(new FileEntryViewModel(new FileInfo(fileName)));
                    }
                }
            }
            Files = fileEntryViewModels;
        }

        internal void OnRemoveFileButtonClick()
        {
            // SelectedFile is cleared after removal because the removed entry is no longer in the
            // list.
            if (SelectedFile != null)
            {
                ObservableCollection<FileEntryViewModel> fileEntries = Files;
                fileEntries.Remove(SelectedFile);
                SelectedFile = null;
                Files = fileEntries;
            }
        }

        internal void OnClearAllFilesButtonClick()
        {
            Files.Clear();
        }

        internal void OnCancelButtonClick(Window window)
        {
            window.Close();
        }

        internal async Task OnEncryptButtonClick(Window window)
        {
            // Takes a snapshot of the entries, and the loop below iterates that copy.
            var fileEntries = Files.ToList();

            if (fileEntries.Count != 0)
            {
                try
                {
                    // Offers only certificates whose key usage allows key agreement and whose
                    // NotAfter is later than the current UTC time.
                    var certsShortInfo = UapkiNet.Uapki.GetCertsShortInfoList().Where(c =>
                        c.KeyUsage.KeyAgreement && c.Validity.NotAfter > DateTime.UtcNow).ToList();
                    List<CertificateShortInfo>? selected = await Helpers.Dialogs.ShowWindowSelectCerts(window, certsShortInfo, Resources.Msg_SelectRecipientCerts, true);
                    // A null or empty selection ends the method with no message.
                    if (selected != null && selected.Count > 0)
                    {
                        var selectedIds = selected.Select(c => c.CertId).ToList();
                        var successCount = 0;
                        foreach (var fileEntry in fileEntries)
                        {
                            // Files deleted since they were added are skipped and not counted; for
                            // example, three entries with one missing report a count of two.
                            if (File.Exists(fileEntry.FullName))
                            {
                                // A failure here or while writing jumps to the catch blocks, so
                                // earlier files stay written and marked done while later ones keep
                                // their old status.
                                var encryptedBytes = UapkiNet.Uapki.Encrypt(File.ReadAllBytes(fileEntry.FullName),
                                    selectedIds,
                                    _selectedEncryptAlgo.Oid, _selectedEncryptAlgo.KdfOid);
                                // The output name is the source name plus .p7e, so report.pdf
                                // becomes report.pdf.p7e. WriteAllBytes overwrites an existing
                                // file with that name.
                                File.WriteAllBytes(fileEntry.FullName + ".p7e", encryptedBytes);
                                fileEntry.Status = Resources.Encrypt_StatusDone;
                                successCount++;
                            }
                        }

                        await Helpers.Dialogs.ShowWindowMessageBox(window, Resources.Msg_Notification,
                            string.Format(Resources.Msg_EncryptionSuccess, successCount), MessaboxType.Notification);
                    }
                }
                catch (UapkiException e)
                {
                    // Library errors get their own title, apart from the general error case below.
                    await Helpers.Dialogs.ShowWindowMessageBox(window, Resources.Msg_CryptoLibError, e.Message,
                        MessaboxType.Error);
                }
                catch (Exception e)
                {
                    await Helpers.Dialogs.ShowWindowMessageBox(window, Resources.Msg_Error, e.Message,
                        MessaboxType.Error);
                }
            }
        }

        internal IEnumerable<IStorageItem>? DroppedFiles {
            get => _droppedFiles;
            set {
                // Items are processed only when a new non-null sequence is set. TryGetLocalPath
                // may yield null, and File.Exists returns false for null, so such items are
                // skipped.
                if (SetProperty(ref _droppedFiles, value) && value != null)
                {
                    var fileEntries = Files;
                    foreach (string? fileName in value.Select(f => f.TryGetLocalPath()))
                    {
                        if (File.Exists(fileName) && !CheckFileDuplicate(fileName, fileEntries))
                        {
                            fileEntries.Add(new FileEntryViewModel(new FileInfo(fileName)));
                        }
                    }
                    Files = fileEntries;
                }
            }
        }

        /// <summary>
        /// A linear scan with ordinal comparison, so the same path in different letter case counts
        /// as a different file.
        /// </summary>
        private static bool CheckFileDuplicate(string fileName, ObservableCollection<FileEntryViewModel> fileEntries)
        {
            foreach (var file in fileEntries)
            {
                if (fileName == file.FullName) return true;
            }
            return false;
        }
    }
}
