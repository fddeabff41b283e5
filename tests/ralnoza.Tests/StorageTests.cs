/*
 * Drives key storage through the program's windows on one software token per test. Test by test,
 * it covers the open dialog, key generation for each scenario, the keys window, password change,
 * saving requests, and adding certificates to the storage. The last test checks the offered DSTU
 * 4145 curves without starting the program. StartWithToken creates the token file with the shared
 * password and leaves it closed, so every flow starts from the storage dialog. Requests are
 * checked by parsing them with BouncyCastle and by reopening the token file, which shows what the
 * windows actually wrote.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

public class StorageTests
{
    /// <summary>
    /// The password must stay equal to OpenToken's default argument, because most tests answer the
    /// dialog without passing one.
    /// </summary>
    private const string Password = "secret-1";

    /// <summary>Starts the program with a software token holding an empty key storage.</summary>
    private static (Window Main, string Token) StartWithToken()
    {
        var main = StartProgram();
        // Opening a new file with both flags true creates the token, and the dialog later lists it
        // by the file's base name, token1.
        string token = Path.Combine(UseTokenFolder(), "token1.dat");
        Uapki.OpenStorage(token, Password, true, true);
        Uapki.CloseStorage();
        return (main, token);
    }

    /// <summary>
    /// Writing savecsr-path.json makes the save window start in this folder. The $$ raw string
    /// keeps the JSON braces literal.
    /// </summary>
    private static void RememberCsrFolder(string dir) =>
        File.WriteAllText(Path.Combine(SystemHelper.UserConfigDirectory, "savecsr-path.json"), $$"""{"Directory":"{{dir}}"}""");

    /// <summary>The request is signed by its own key and asks for the usage of that key.</summary>
    private static Pkcs10CertificationRequest CheckCsr(byte[] der, int usage)
    {
        var csr = new Pkcs10CertificationRequest(der);
        // The request's signature is verified with the public key it carries, so the check shows
        // the request was signed by that key.
        Assert.True(csr.Verify((Org.BouncyCastle.Crypto.IVerifierFactoryProvider)new Dstu4145.VerifierProvider(Dstu4145.PublicKey(csr.GetCertificationRequestInfo().SubjectPublicKeyInfo))));
        // The KeyUsage extension must equal the given flags exactly, so a signing request that
        // also asked for key agreement would fail.
        Assert.Equal(new KeyUsage(usage), KeyUsage.GetInstance(csr.GetRequestedExtensions().GetExtension(X509Extensions.KeyUsage).GetParsedValue()));
        return csr;
    }

    [AvaloniaFact]
    public void Storage_dialog_lists_the_token_refuses_a_wrong_password_and_cancel_leaves_nothing_open()
    {
        var (main, _) = StartWithToken();
        Click(Button(main, Resources.Main_ViewKeys));
        // A wrong password leaves the dialog open and shows an error box owned by it.
        var dialog = OpenToken(main, "wrong-password");
        var box = Owned<MessageBoxWindow>(dialog);
        Assert.Contains(Resources.Msg_WrongPasswordOrCorrupted, Text(box));
        box.Close();
        var vm = (OpenStorageViewModel)dialog.DataContext!;
        Assert.True(dialog.IsVisible);
        Assert.Equal(("Software token", "token1"), (vm.Storages[0].Model, vm.Storages[0].Name));
        // Refreshing lists the same single token again, not a duplicate.
        Click(Button(dialog, Resources.Btn_Refresh));
        Assert.Single(vm.Storages);
        Click(Button(dialog, Resources.Btn_Cancel));
        Assert.False(dialog.IsVisible);
        Assert.Null(Uapki.OpenedKeyStorage);
    }

    [AvaloniaFact]
    public void Key_generation_makes_each_scenarios_keys_and_saves_their_requests()
    {
        var (main, token) = StartWithToken();
        string csrDir = Directory.CreateDirectory(Path.Combine(Home, "csr", System.Guid.NewGuid().ToString("N"))).FullName;
        RememberCsrFolder(csrDir);
        string[] scenarios = [Resources.KeyGen_Scenario_DstuSignAndKep, Resources.KeyGen_Scenario_DstuSignOnly,
            Resources.KeyGen_Scenario_DstuKepOnly, Resources.KeyGen_Scenario_EcdsaSignOnly, Resources.KeyGen_Scenario_RsaSignOnly];
        // The five scenarios make six keys in all. The combined DSTU scenario makes two, and each
        // other scenario makes one. The signing keys use the chosen M307 curve, while both
        // key-agreement keys come out on M431.
        string[] expected = ["ECDSA, P-384", "RSA, 3072 bits", "DSTU 4145, M431 (PB)", "DSTU 4145, M307 (PB)", "DSTU 4145, M431 (PB)", "DSTU 4145, M307 (PB)"];
        foreach (string scenario in scenarios)
        {
            Click(Button(main, Resources.Main_GenerateKeys));
            OpenToken(main);
            var keyGen = Owned<KeyGenWindow>(main);
            var vm = (KeyGenViewModel)keyGen.DataContext!;
            vm.SelectedScenarioDisplay = scenario;
            vm.SelectedDstuSignDisplay = Resources.KeyParam_M307_PB;
            vm.SelectedEcdsaDisplay = Resources.KeyParam_P384;
            vm.SelectedRsaDisplay = Resources.KeyParam_RSA3072;
            Click(Button(keyGen, Resources.KeyGen_Generate));
            var save = WaitFor<SaveCsrWindow>(main);
            var saveVm = (SaveCsrViewModel)save.DataContext!;
            // Only the combined scenario saves an archive, csrs.zip. The others write separate
            // files into the folder.
            saveVm.SaveAsArchive = scenario == Resources.KeyGen_Scenario_DstuSignAndKep;
            // A request that cannot be written (no file name), as files or in the archive, is reported and the window stays open.
            saveVm.SignFileName = saveVm.KepFileName = "";
            Click(Button(save, Resources.Btn_Save));
            Owned<MessageBoxWindow>(save).Close();
            // The error box's Close is handled by the dispatcher, so the jobs run before the
            // window's visibility is checked.
            Dispatcher.UIThread.RunJobs();
            Assert.True(save.IsVisible);
            (saveVm.SignFileName, saveVm.KepFileName) = ("sign.p10", "kep.p10");
            Click(Button(save, Resources.Btn_Save));
            // Saving finishes off the UI thread, so the test waits until the window hides itself.
            Until(() => !save.IsVisible);
            if (scenario == Resources.KeyGen_Scenario_DstuSignAndKep)
            {
                using var zip = ZipFile.OpenRead(Path.Combine(csrDir, "csrs.zip"));
                Assert.Equal(["sign.p10", "kep.p10"], zip.Entries.Select(e => e.Name));
                using var kep = new MemoryStream();
                zip.GetEntry("kep.p10")!.Open().CopyTo(kep);
                CheckCsr(kep.ToArray(), KeyUsage.KeyAgreement);
            }
            else if (scenario == Resources.KeyGen_Scenario_DstuKepOnly)
                CheckCsr(File.ReadAllBytes(Path.Combine(csrDir, "kep.p10")), KeyUsage.KeyAgreement);
            else
                CheckCsr(File.ReadAllBytes(Path.Combine(csrDir, "sign.p10")), KeyUsage.DigitalSignature | KeyUsage.NonRepudiation);
        }
        // The keys are in the token's file, under its password.
        Uapki.OpenStorage(token, Password, false, false);
        // Both lists are sorted, so the comparison ignores the order in which the storage lists
        // its keys.
        Assert.Equal(expected.Order(), Uapki.OpenedKeyStorage!.Storage.Keys!.Select(k => k.Algorithm).Order());
        // Four of the six keys are for signing: the two M307 keys, the ECDSA key and the RSA key.
        Assert.Equal(4, Uapki.OpenedKeyStorage.Storage.Keys!.Count(k => k.Purpose == "Signing"));
        Uapki.CloseStorage();
    }

    /// <summary>
    /// Generates keys labelled KEY0 to KEY(count-1) on the M257 curve in an open storage, then
    /// closes it. Returns the last key's id, or an empty string when count is 0.
    /// </summary>
    private static string GenerateKeys(string token, int count)
    {
        Uapki.OpenStorage(token, Password, true, false);
        string id = "";
        for (int i = 0; i < count; i++)
            id = Uapki.GenerateKey("KEY" + i, "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM257PB.Oid(), false);
        Uapki.CloseStorage();
        return id;
    }

    [AvaloniaFact]
    public void Keys_window_lists_the_keys_and_destroy_removes_one_after_yes()
    {
        var (main, token) = StartWithToken();
        GenerateKeys(token, 2);
        Click(Button(main, Resources.Main_ViewKeys));
        OpenToken(main);
        var keys = Owned<KeysWindow>(main);
        var vm = (KeysViewModel)keys.DataContext!;
        Assert.Equal(["KEY0", "KEY1"], vm.Keys.Select(k => k.Label));
        Assert.Equal("DSTU 4145, M257 (PB)", vm.Keys[0].Algorithm);
        // The id has 64 hex characters. The CSR test shows it is the hex of the Dstu4145.Hash of
        // the key's public key.
        Assert.Equal(64, vm.Keys[0].Id.Length);

        // The test picks no key, and destroy removes KEY0, the first one listed.
        Click(Button(keys, Resources.KeysWindow_BtnDestroy));
        Click(Button(Owned<MessageBoxYesNoWindow>(keys), Resources.Btn_Yes));

        Assert.Equal(["KEY1"], vm.Keys.Select(k => k.Label));
        // Reopening the file shows the removal was written to the token and not only to the view
        // model.
        Uapki.OpenStorage(token, Password, false, false);
        Assert.Equal(["KEY1"], Uapki.OpenedKeyStorage!.Storage.Keys!.Select(k => k.Label));
    }

    [AvaloniaFact]
    public void Change_password_enforces_length_and_match_then_only_the_new_password_opens()
    {
        var (main, token) = StartWithToken();
        Click(Button(main, Resources.Main_ChangePassword));
        OpenToken(main);
        var window = Owned<ChangePasswordWindow>(main);
        var vm = (ChangePasswordViewModel)window.DataContext!;
        vm.NewPassword = vm.ConfirmPassword = "abc";
        // Three characters fail the length rule before the match is checked. The message is built
        // with the bounds 6 and 64.
        Assert.Equal((false, string.Format(Resources.ChgPwd_LengthError, 6, 64)), (vm.PasswordCanBeAccepted, vm.MessageString));
        vm.NewPassword = "new-secret";
        Assert.Equal((false, Resources.ChgPwd_MismatchError), (vm.PasswordCanBeAccepted, vm.MessageString));
        vm.ConfirmPassword = "new-secret";
        Assert.True(vm.PasswordCanBeAccepted);
        Click(Button(window, Resources.Btn_OK));
        // The message box's button caption is matched exactly as written, letter for letter.
        Click(Button(Owned<MessageBoxWindow>(window), "ОК"));
        Assert.False(window.IsVisible);

        // The old password now fails with IsWrongPassword set, so the change was saved to the
        // file.
        Assert.True(Assert.Throws<UapkiException>(() => Uapki.OpenStorage(token, Password, false, false)).IsWrongPassword);
        Uapki.OpenStorage(token, "new-secret", false, false);
        // Creating a second storage with the password "abc" throws.
        Assert.Throws<UapkiException>(() => Uapki.OpenStorage(token + "2", "abc", true, true));
    }

    [AvaloniaFact]
    public void Create_csr_saves_the_request_of_the_key_picked_in_the_keys_window()
    {
        var (main, token) = StartWithToken();
        // After two keys, keyId is KEY1's, so the loop below expects the subject CN=KEY1.
        string keyId = GenerateKeys(token, 2);
        Uapki.OpenStorage(token, Password, true, false);
        string kepKeyId = Uapki.GenerateKey("KEP", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM257PB.Oid(), true);
        Uapki.CloseStorage();
        // Remembers the folder, then goes through Create CSR, the storage dialog and the keys
        // window, picks the key by id, and returns the save window that opens.
        SaveCsrWindow CreateCsr(string id, string csrDir)
        {
            RememberCsrFolder(csrDir);
            Click(Button(main, Resources.Main_CreateCsr));
            OpenToken(main);
            var keys = Owned<KeysWindow>(main);
            var vm = (KeysViewModel)keys.DataContext!;
            vm.SelectedKey = vm.Keys.Single(k => k.Id == id);
            Click(Button(keys, Resources.KeysWindow_BtnSelect));
            return Owned<SaveCsrWindow>(main);
        }
        // A signing key's request goes into the signing slot, a key-agreement key's into its own.
        foreach (var (id, name, file, usage) in new[] { (keyId, "KEY1", "sign.p10", KeyUsage.DigitalSignature | KeyUsage.NonRepudiation), (kepKeyId, "KEP", "kep.p10", KeyUsage.KeyAgreement) })
        {
            string csrDir = Directory.CreateDirectory(Path.Combine(Home, "csr", System.Guid.NewGuid().ToString("N"))).FullName;
            var save = CreateCsr(id, csrDir);
            // HasKepKey is true only for the key generated with the last argument true.
            Assert.Equal(id == kepKeyId, ((SaveCsrViewModel)save.DataContext!).HasKepKey);
            Click(Button(save, Resources.Btn_Save));
            Until(() => !save.IsVisible);

            // Only the one expected request file is written; no file is written for the other
            // slot.
            Assert.Equal([file], Directory.GetFiles(csrDir).Select(Path.GetFileName));
            var csr = CheckCsr(File.ReadAllBytes(Path.Combine(csrDir, file)), usage);
            Assert.Equal("CN=" + name, csr.GetCertificationRequestInfo().Subject.ToString());
            // The request's public key hashes to the picked key's id, so the request is for that
            // exact key.
            Assert.Equal(id, System.Convert.ToHexString(Dstu4145.Hash(csr.GetCertificationRequestInfo().SubjectPublicKeyInfo.PublicKey.GetBytes())));
        }

        // The remembered folder is gone and the folder picker is cancelled: nothing is written, no error, the window stays.
        string gone = Directory.CreateDirectory(Path.Combine(Home, "csr", System.Guid.NewGuid().ToString("N"))).FullName;
        var saveAgain = CreateCsr(keyId, gone);
        // The folder is deleted after the save window opens and before Save, so the remembered
        // path no longer exists when saving.
        Directory.Delete(gone);
        Click(Button(saveAgain, Resources.Btn_Save));
        Assert.True(saveAgain.IsVisible);
        Assert.Empty(saveAgain.OwnedWindows);
        Assert.False(Directory.Exists(gone));
        saveAgain.Close();
    }

    [AvaloniaFact]
    public void Certificates_on_storage_go_beside_their_key_and_one_for_no_key_is_refused()
    {
        var (main, token) = StartWithToken();
        string keyId = GenerateKeys(token, 1);
        Uapki.OpenStorage(token, Password, false, false);
        // GetCsr needs the storage open, so the request is taken before it is closed.
        var csr = new Pkcs10CertificationRequest(GetCsr(keyId));
        Uapki.CloseStorage();
        var ca = new TestPki("Test DSTU CA");
        // The certificate is issued for the storage key's own public key, so it matches that key.
        // The CN is Key Owner.
        var cert = ca.Issue(new X509Name("CN=Key Owner"), Dstu4145.PublicKey(csr.GetCertificationRequestInfo().SubjectPublicKeyInfo));

        Click(Button(main, Resources.Main_CertsOnStorage));
        OpenToken(main);
        var window = Owned<CertsListWindow>(main);
        var vm = (CertsListViewModel)window.DataContext!;
        // The second certificate is for a user key that the storage does not hold.
        Drop(window, SaveFile("own.cer", cert.GetEncoded()), SaveFile("other.cer", ca.User("Other").GetEncoded()));
        // The refusal box is found through Opened, since the test looks for it among all opened
        // windows and not among the list window's owned ones.
        var box = Opened.OfType<MessageBoxWindow>().Last();
        Assert.Contains("No key in the storage matches", Text(box));
        box.Close();
        Assert.Equal(["Key Owner"], vm.Certificates.Select(c => c.Subject.CN));

        // Updating the keys of the opened storage makes the owner come from the certificate just
        // added.
        Uapki.UpdateKeysInOpenedStorage(false);
        Assert.Equal("Key Owner", Uapki.OpenedKeyStorage!.Storage.Keys!.Single().Owner);
        window.Close();
    }

    private static byte[] GetCsr(string keyId)
    {
        // SelectKey must come before GetCsr, which uses the selected key.
        Uapki.SelectKey(keyId);
        return Uapki.GetCsr(Uapki.SignAlgo.Dstu4145);
    }

    [Fact]
    public void The_dstu_4145_curves_offered_have_base_points_of_order_n()
    {
        foreach (var p in new[] { Uapki.KeyParameter.DstuM233PB, Uapki.KeyParameter.DstuM257PB, Uapki.KeyParameter.DstuM307PB, Uapki.KeyParameter.DstuM367PB, Uapki.KeyParameter.DstuM431PB })
        {
            var curve = Dstu4145.Curve(new Org.BouncyCastle.Asn1.DerObjectIdentifier(p.Oid()));
            // Multiplying the base point by N gives the point at infinity, so G has order dividing
            // N as the curve's parameters require.
            Assert.True(curve.G.Multiply(curve.N).IsInfinity);
            // The field size is read from the name's characters 5 to 7. For DstuM257PB, [5..8]
            // gives "257".
            Assert.Equal(int.Parse(p.ToString()[5..8]), curve.Curve.FieldSize);
        }
    }
}
