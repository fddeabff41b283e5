/*
 * Backs the file-signing window by holding the files to sign, the signature formats, the
 * algorithms offered for the globally selected key, and the detached-data and include-certificate
 * options. The constructor finds the opened storage's mechanism for the key's algorithm and picks
 * a default algorithm from it. Files arrive by drag and drop or the file picker and are skipped
 * when missing or already listed. After each change Files is reassigned so the OK button state is
 * recomputed from the count. OK passes every listed path to Uapki.SignFiles in one call and
 * reports the outcome in a message box.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using UapkiClient.Helpers;
using UapkiClient.Models;
using UapkiClient.Views;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels;

public class SignFilesViewModel : BaseViewModel
{
    private FileEntryViewModel? _selectedFile;
    private ObservableCollection<FileEntryViewModel> _files;
    private ObservableCollection<SignAlgo> _signAlgos;
    private SignAlgo _selectedSignAlgo;
    private ObservableCollection<SignatureFormat> _signFormats;
    private SignatureFormat _selectedSignFormat;
    private IEnumerable<IStorageItem>? _droppedFiles;
    /// <summary>
    /// Starts false to match the empty list; the Files setter later sets it to whether the list has
    /// any entries.
    /// </summary>
    private bool _okButtonEnabled = false;

    public SignFilesViewModel()
    {
        _files = [];

        _signFormats =
        [
            SignatureFormat.CAdES_BES,
            SignatureFormat.CAdES_C,
            SignatureFormat.CAdES_A,
            SignatureFormat.CMS
        ];
        _selectedSignFormat = SignatureFormat.CMS;

        // Null when no storage is open, it reports no mechanisms, or none matches the selected
        // key's algorithm; any of these aborts construction with the key-not-selected message.
        MechanismInfo? mi = UapkiNet.Uapki.OpenedKeyStorage?.StorageInfo?.Mechanisms?.
            FirstOrDefault(r => r.Algo == UapkiNet.Uapki.SelectedKey?.Key?.KeyAlgo);
        if(mi == null)
        {
            throw new Exception(UapkiClient.Resources.Msg_SignKeyNotSelected);
        }
        
        // First() below throws InvalidOperationException if the mechanism lists no signing
        // algorithms.
        _signAlgos = new(mi.SignAlgos);
        SelectedKeyInfo key = UapkiNet.Uapki.SelectedKey;
        // Fallback kept when the loop below finds no preferred algorithm for the key type.
        _selectedSignAlgo = _signAlgos.First();
        // Scans in list order and stops at the first preferred match: DSTU4145WithGOST34311 for a
        // DSTU 4145 key whose parameter is at or below M431, between M257 and M509, or at or above
        // M571; ECDSAWithSHA256 for an ECDSA key; RSAWithSHA256 for an RSA key. Because && binds
        // tighter than ||, each of the three DSTU clauses is a complete test on its own.
        for (int i = 0; i < _signAlgos.Count; i++)
        {
            if (key.Key?.KeyAlgo == UapkiNet.Uapki.KeyAlgo.Dstu4145 && _signAlgos[i] == SignAlgo.DSTU4145WithGOST34311 &&
                key.Key.KeyParam <= KeyParam.DSTU4145_M431 ||
                key.Key?.KeyAlgo == UapkiNet.Uapki.KeyAlgo.Dstu4145 && _signAlgos[i] == SignAlgo.DSTU4145WithGOST34311 &&
                key.Key.KeyParam >= KeyParam.DSTU4145_M257 && key.Key.KeyParam <= KeyParam.DSTU4145_M509 ||
                key.Key?.KeyAlgo == UapkiNet.Uapki.KeyAlgo.Dstu4145 && _signAlgos[i] == SignAlgo.DSTU4145WithGOST34311 &&
                key.Key.KeyParam >= KeyParam.DSTU4145_M571)
            {
                _selectedSignAlgo = _signAlgos[i];
                break;
            }
            else if (key.Key?.KeyAlgo == UapkiNet.Uapki.KeyAlgo.Ecdsa && _signAlgos[i] == SignAlgo.ECDSAWithSHA256)
            {
                _selectedSignAlgo = _signAlgos[i];
                break;
            }
            else if (key.Key?.KeyAlgo == UapkiNet.Uapki.KeyAlgo.Rsa && _signAlgos[i] == SignAlgo.RSAWithSHA256)
            {
                _selectedSignAlgo = _signAlgos[i];
                break;
            }
        }

        // Both options default to on; the view can toggle them through these auto-properties.
        DetachedData = true;
        IncludeCert = true;
    }

    /// <summary>
    /// These read the global selected key on every access and fall back to an empty string when
    /// there is no certificate.
    /// </summary>
    internal static string CertCn => SelectedKey?.Cert?.Subject.CN ?? "";

    internal static string CertO => SelectedKey?.Cert?.Subject.O ?? "";

    internal static string CertCa => SelectedKey?.Cert?.Issuer.CN ?? "";
    /// <summary>
    /// Null parts concatenate as empty strings, so with no key this yields ", ".
    /// </summary>
    internal static string KeyAlgo => SelectedKey?.Key?.KeyAlgoDisplay + ", " + SelectedKey?.Key?.KeyParamDisplay;
    internal bool DetachedData { get; set; }
    internal bool IncludeCert { get; set; }

    internal FileEntryViewModel? SelectedFile
    {
        get => _selectedFile;
        set => SetProperty(ref _selectedFile, value);
    }

    internal ObservableCollection<FileEntryViewModel> Files
    {
        get => _files;
        set
        {
            SetProperty(ref _files, value);
            // Recomputed on every assignment, so callers that change the collection reassign it,
            // even as the same instance, to refresh the OK button.
            ButtonOkEnabled = _files.Count > 0;
        }
    }

    internal ObservableCollection<SignatureFormat> SignFormats => _signFormats;

    internal ObservableCollection<SignAlgo> SignAlgos => _signAlgos;

    internal SignAlgo SelectedSignAlgo
    {
        get => _selectedSignAlgo;
        set => SetProperty(ref _selectedSignAlgo, value);
    }

    internal SignatureFormat SelectedSignFormat
    {
        get => _selectedSignFormat;
        set => SetProperty(ref _selectedSignFormat, value);
    }

    internal IEnumerable<IStorageItem>? DroppedFiles
    {
        get => _droppedFiles;
        set
        {
            SetProperty(ref _droppedFiles, value);
            // A null assignment only stores the value; nothing is added to the list.
            if (value == null)
            {
                return;
            }

            ObservableCollection<FileEntryViewModel> fileEntries = Files;
            foreach (IStorageItem file in value)
            {
                // Items with no local path give null, and File.Exists returns false for null and
                // for folders, so such items are skipped.
                string? filePath = file.TryGetLocalPath();
                if(File.Exists(filePath) && !CheckFileDuplicate(filePath, fileEntries))
                {
                    fileEntries.Add(new(new(filePath)));
                }
            }
            Files = fileEntries;
        }
    }

    internal bool ButtonOkEnabled { get => _okButtonEnabled; set => SetProperty(ref _okButtonEnabled, value); }

    internal async Task OnAddFileButtonClick(Window owner)
    {
        ObservableCollection<FileEntryViewModel> fileEntries = Files;
        IReadOnlyList<IStorageFile>? files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Resources.Dlg_SelectFilesToSign,
            AllowMultiple = true,
            FileTypeFilter =
            [
                FilePickerFileTypes.All
            ]
        });

        if (files != null)
        {
            foreach (string fileName in files.Select(f => f.Path.LocalPath))
            {
                if (!File.Exists(fileName) || CheckFileDuplicate(fileName, fileEntries))
                {
                    continue;
                }
                FileEntryViewModel fileInfo = new(new(fileName));
                // GetStatus needs the key's certificate; without one the file's status is shown as
                // "?".
                if (UapkiNet.Uapki.SelectedKey?.Cert is null)
                {
                    fileInfo.Status = "?";
                }
                else
                {
                    // Signed shows the signed-by-you text and SignedOther the plain signed text; a
                    // status not listed here leaves Status unset.
                    switch (SignedFileHelper.GetStatus(fileInfo.FullName, UapkiNet.Uapki.SelectedKey.Cert).SignatureStatus)
                    {
                        case SignedFileHelper.SignatureStatus.NotSigned:
                            fileInfo.Status = Resources.Sign_StatusNotSigned;
                            break;
                        case SignedFileHelper.SignatureStatus.SignedOther:
                            fileInfo.Status = Resources.Sign_StatusSigned;
                            break;
                        case SignedFileHelper.SignatureStatus.Signed:
                            fileInfo.Status = Resources.Sign_StatusSignedByYou;
                            break;
                        case SignedFileHelper.SignatureStatus.SignedTooBig:
                            fileInfo.Status = Resources.Sign_StatusTooBig;
                            break;
                    }
                }

                fileEntries.Add(fileInfo);
            }
        }

        Files = fileEntries;
    }
    internal void OnRemoveFileButtonClick()
    {
        if (SelectedFile is not null)
        {
            ObservableCollection<FileEntryViewModel> fileEntries = Files;
            // The selection is cleared after removal so it no longer points at an entry that has
            // left the list.
            fileEntries.Remove(SelectedFile);
            SelectedFile = null;
            Files = fileEntries;
        }
    }

    internal void OnClearAllFilesButtonClick()
    {
        // Empties the same collection in place without going through the Files setter.
        Files.Clear();
    }

    internal void OnCancelButtonClick(Window window)
    {
        window.Close();
    }

    internal async Task OnOkButtonClick(Window owner)
    {
        try
        {
            // The query is lazy; it is only turned into an array after the empty check.
            IEnumerable<string> filesName = Files.Select(e => e.FullName);
            if (Files.Count == 0)
            {
                return;
            }
            // One call signs all files with the chosen algorithm, format and options, and the user
            // config decides whether certificate validation is skipped first. If it throws, no
            // status changes and the catch blocks show the error.
            UapkiNet.Uapki.SignFiles(filesName.ToArray(), _selectedSignAlgo, SelectedSignFormat, DetachedData,
                IncludeCert, ConfigHelper.UserConfig.SkipCertValidationBeforeSign);
            foreach (FileEntryViewModel file in Files)
            {
                // After a successful call every listed file is marked signed, whatever its earlier
                // status.
                file.Status = Resources.Sign_StatusSigned;
            }

            // Files.Count fills the success message placeholder, so three listed files give 3.
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Notification,
            string.Format(Resources.Msg_SignSuccess, Files.Count), MessaboxType.Notification);
        }
        catch (UapkiException ex)
        {
            // Library exceptions are caught first to get the crypto-library title; anything else
            // falls to the general handler.
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, ex.Message,
            MessaboxType.Error);
        }
        catch (Exception ex)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message,
            MessaboxType.Error);
        }
    }

    /// <summary>
    /// Linear scan using ordinal, case-sensitive equality on the full path, so paths differing only
    /// in letter case count as different files.
    /// </summary>
    private static bool CheckFileDuplicate(string fileName, ObservableCollection<FileEntryViewModel> currentFiles)
    {
        foreach (FileEntryViewModel item in currentFiles)
        {
            if (fileName == item.FullName)
            {
                return true;
            }
        }
        return false;
    }
}
