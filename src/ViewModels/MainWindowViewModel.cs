/*
 * Runs each main-window action inside one wrapper that turns exceptions into error boxes. Actions
 * that need keys first go through the storage dialog. The wrapper then always closes the library's
 * storage afterwards, so a storage stays open only for one action. Signing and decryption also
 * pick a key through its certificate's usage before they act. The settings action reloads the
 * configuration and initializes the library again after its dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using UapkiClient.Helpers;
using UapkiClient.ViewModels.Actions;
using UapkiClient.Views;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels;

/// <summary>
/// One handler per main-window button. Key operations open a key storage first and close it again
/// when their window closes.
/// </summary>
public class MainWindowViewModel : BaseViewModel
{
    /// <summary>Runs a job, showing the library's and other failures in an error box.</summary>
    private static async Task RunAsync(Window owner, Func<Task> job, bool closeStorage = false)
    {
        // The caught error is shown and not rethrown, so the caller's task completes normally.
        try
        {
            await job();
        }
        catch (UapkiException e)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, e.Message, MessaboxType.Error);
        }
        catch (Exception e)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
        }
        finally
        {
            // Runs after success, failure or cancel, so the opened storage does not outlive the
            // action.
            if (closeStorage)
                Uapki.CloseStorage();
        }
    }

    /// <summary>Opens a storage through the storage dialog, then runs the job on it.</summary>
    private static Task RunOnStorageAsync(Window owner, bool rw, Func<Task> job, bool genkey = false) =>
        RunAsync(owner, async () =>
        {
            // When the dialog does not report an opened storage, the job is skipped, but
            // CloseStorage still runs in RunAsync.
            if (await Dialogs.ShowWindowOpenStorage(owner, rw, genkey))
                await job();
        }, true);

    /// <summary>
    /// The storage's certificates that pass the filter; when there are several the user picks one.
    /// Selects the key of the chosen certificate in the library.
    /// </summary>
    private static async Task<bool> SelectKeyByCertAsync(Window owner, Func<CertificateShortInfo, bool> filter, string noneMessage, string caption)
    {
        // Refreshes the key list of the opened storage before it is read.
        Uapki.UpdateKeysInOpenedStorage(true);
        // Each certificate that passes the filter is paired with its key. Keys without
        // certificates add nothing, and when no storage is open the list is empty.
        var pairs = (Uapki.OpenedKeyStorage?.Storage.Keys ?? [])
            .SelectMany(k => (k.Certs ?? []).Where(filter).Select(c => (Key: k, Cert: c))).ToList();
        if (pairs.Count == 0)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Warning, noneMessage, MessaboxType.Warning);
            return false;
        }
        // With exactly one match it is used without asking.
        CertificateShortInfo? cert = pairs[0].Cert;
        if (pairs.Count > 1)
        {
            // Null or an empty choice from the picker ends the selection with false.
            cert = (await Dialogs.ShowWindowSelectCerts(owner, pairs.Select(p => p.Cert).ToList(), caption, false))?.FirstOrDefault();
            if (cert == null)
                return false;
        }
        // The key is looked up again by certificate id. If two keys carry the same certificate id,
        // the first one is used.
        Uapki.SelectKey(pairs.First(p => p.Cert.CertId == cert.CertId).Key.Id, cert.CertId);
        return true;
    }

    internal Task OnSignButtonClick(Window owner) => RunOnStorageAsync(owner, false, async () =>
    {
        // Only certificates whose key usage includes DigitalSignature qualify. The signing window
        // opens only once a key is selected.
        if (await SelectKeyByCertAsync(owner, c => c.KeyUsage.Bits.Contains("DigitalSignature"), Resources.Msg_NoSignCerts, Resources.Msg_SelectSignCert))
            await new SignFilesWindow { DataContext = new SignFilesViewModel() }.ShowDialog(owner);
    });

    internal Task OnVerifySignButtonClick(Window owner) => RunAsync(owner, async () =>
    {
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Resources.Dlg_SelectFileToVerify,
            FileTypeFilter = [new(Resources.Dlg_SignedFilesFilter) { Patterns = ["*.p7s", "*.p7m"] }, FilePickerFileTypes.All],
        });
        // Only the first picked file is used. A file with no local path ends the action quietly.
        string? path = files.Count > 0 ? files[0].TryGetLocalPath() : null;
        if (path == null)
            return;
        // A detached signature FILE.p7s is checked against FILE beside it.
        string dataPath = path[..^Path.GetExtension(path).Length];
        // The data is read only for a ".p7s" (the check is case-sensitive) whose data file exists.
        // Otherwise null is passed, as for a signature that holds its own content.
        byte[]? content = Path.GetExtension(path) == ".p7s" && File.Exists(dataPath) ? File.ReadAllBytes(dataPath) : null;
        ValidationResult result;
        try
        {
            // Verification errors get their own message here; other exceptions go on to RunAsync.
            result = Uapki.Verify(File.ReadAllBytes(path), content);
        }
        catch (UapkiException e)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, Resources.Msg_VerifySignError + "\n" + e.Message, MessaboxType.Error);
            return;
        }
        await new VerifyResultWindow { DataContext = new VerifyResultViewModel(result) }.ShowDialog(owner);
    });

    internal Task OnEncryptButtonClick(Window owner) => RunAsync(owner, () =>
        new EncryptFilesWindow { DataContext = new EncryptFilesViewModel() }.ShowDialog(owner));

    internal Task OnDecryptButtonClick(Window owner) => RunOnStorageAsync(owner, false, async () =>
    {
        // Only certificates whose key usage allows key agreement qualify for decryption.
        if (!await SelectKeyByCertAsync(owner, c => c.KeyUsage.KeyAgreement, Resources.Msg_NoDecryptCerts, Resources.Msg_SelectRecipientCerts))
            return;
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Resources.Dlg_SelectEncryptedFiles,
            AllowMultiple = true,
            FileTypeFilter = [new(Resources.Dlg_EncryptedFilesFilter) { Patterns = ["*.p7e"] }, FilePickerFileTypes.All],
        });
        // Files without a local path are dropped.
        var paths = files.Select(f => f.TryGetLocalPath()).OfType<string>().ToList();
        if (paths.Count == 0)
            return;
        int done = 0;
        // A library error on one file is reported and the loop goes on. Other exceptions, such as
        // I/O errors, leave the loop and reach RunAsync, so no summary is shown then.
        foreach (string path in paths)
        {
            try
            {
                byte[] data = Uapki.Decrypt(File.ReadAllBytes(path));
                // The output goes beside the input: "a.txt.p7e" becomes "a.txt", and any other
                // name gets ".dec" appended. An existing file there is overwritten.
                File.WriteAllBytes(path.EndsWith(".p7e") ? path[..^4] : path + ".dec", data);
                done++;
            }
            catch (UapkiException e)
            {
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError,
                    string.Format(Resources.Msg_FileNotDecrypted, Path.GetFileName(path), e.Message), MessaboxType.Error);
            }
        }
        // All files done, some done (2 of 3 gives the partial text with 2 and 3), or none; each
        // case has its own text.
        string summary = done == paths.Count ? string.Format(Resources.Msg_DecryptionSuccess, done)
            : done > 0 ? string.Format(Resources.Msg_DecryptionPartial, done, paths.Count)
            : Resources.Msg_DecryptionNotDone;
        await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Notification, summary, MessaboxType.Notification);
    });

    internal Task OnKeyGenerationClick(Window owner) => RunOnStorageAsync(owner, true, async () =>
    {
        // The storage is opened writable and in generate mode. The CSR window opens only when key
        // generation returns a result.
        var result = await new KeyGenWindow { DataContext = new KeyGenViewModel() }.ShowDialog<KeyGenResult?>(owner);
        if (result != null)
            await new SaveCsrWindow { DataContext = new SaveCsrViewModel(result) }.ShowDialog(owner);
    }, genkey: true);

    internal Task OnRemoveKeysButtonClick(Window owner) => RunOnStorageAsync(owner, true, () =>
        new KeysWindow { DataContext = new KeysViewModel(KeysWindowMode.View) }.ShowDialog(owner));

    internal Task OnChangePwdButtonClick(Window owner) => RunOnStorageAsync(owner, true, () =>
        new ChangePasswordWindow { DataContext = new ChangePasswordViewModel() }.ShowDialog(owner));

    internal Task OnCreateCsrButtonClick(Window owner) => RunOnStorageAsync(owner, false, async () =>
    {
        Uapki.UpdateKeysInOpenedStorage(true);
        // At least one key without certificates is required; otherwise the user is warned and no
        // key window opens.
        if (!(Uapki.OpenedKeyStorage?.Storage.Keys ?? []).Any(k => k.Certs == null || k.Certs.Count == 0))
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Warning, Resources.Msg_NoKeysWithoutCerts, MessaboxType.Warning);
            return;
        }
        var key = await new KeysWindow { DataContext = new KeysViewModel(KeysWindowMode.Select) }.ShowDialog<Key?>(owner);
        if (key == null)
            return;
        Uapki.SelectKey(key.Id);
        // DSTU 4145 keys ask for the matching signature algorithm; for other keys null is passed.
        var csr = Uapki.GetCsr(key.KeyAlgo == KeyAlgo.Dstu4145 ? SignAlgo.Dstu4145 : null);
        // Key-agreement keys fill the kep fields of the result and all other keys fill the sign
        // fields, so the CSR window sees exactly one key.
        var result = key.KeyAgreement
            ? new KeyGenResult { genKepKey = true, kepKeyId = key.Id, kepKeyAlgo = key.KeyAlgo, kepKeyCsr = csr }
            : new KeyGenResult { genSignKey = true, signKeyId = key.Id, signKeyAlgo = key.KeyAlgo, signKeyCsr = csr };
        await new SaveCsrWindow { DataContext = new SaveCsrViewModel(result) }.ShowDialog(owner);
    });

    internal Task OnCertificatesViewButtonClick(Window owner) => RunAsync(owner, () =>
        new CertsListWindow { DataContext = new CertsListViewModel(Resources.Main_CertsOnComputer) }.ShowDialog(owner));

    internal Task OnCertificatesAtStorageViewButtonClick(Window owner) => RunOnStorageAsync(owner, true, () =>
        new CertsListWindow { DataContext = new CertsListViewModel(Resources.Main_CertsOnStorage, true) }.ShowDialog(owner));

    internal Task OnCrlsViewButtonClick(Window owner) => RunAsync(owner, () =>
        new CrlsListWindow { DataContext = new CrlsListViewModel() }.ShowDialog(owner));

    /// <summary>Saved settings reach the library at once: the configuration is loaded anew.</summary>
    internal Task OnSettingsButtonClick(Window owner) => RunAsync(owner, async () =>
    {
        await new ParametersWindow { DataContext = new ParametersViewModel() }.ShowDialog(owner);
        // Reloads and initializes again after every close of the dialog, whether or not anything
        // was saved.
        ConfigHelper.Load();
        Uapki.Init(ConfigHelper.UapkiConfig);
    });

    internal Task OnAboutButtonClick(Window owner) => RunAsync(owner, () =>
        new AboutWindow { DataContext = new AboutViewModel() }.ShowDialog(owner));

    internal Task OnHelpButtonClick(Window owner) => RunAsync(owner, () =>
    {
        // The README beside the program is handed to the system's default handler.
        SystemHelper.OpenBrowser(Path.Combine(SystemHelper.AppConfigDirectory, "README.md"));
        return Task.CompletedTask;
    });

    /// <summary>
    /// Shuts down only under the classic desktop lifetime; under any other lifetime nothing
    /// happens.
    /// </summary>
    internal void OnExitButtonClick()
    {
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
