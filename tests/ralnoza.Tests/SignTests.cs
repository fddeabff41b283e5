/*
 * Drives signing through the main window's Sign files against a CA server, then checks each
 * signature with the library and the result windows. Setup starts the server and an online
 * program, optionally trusts the CA's root, and creates a token whose one signing key has a
 * certificate issued for it. It then closes the storage, so every Sign opens the storage through
 * the dialog again. Sign goes through the storage dialog, an optional certificate picker, the drop
 * and the format settings, and returns the message box's text. Report opens the result window and
 * its details view for the first signature.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiClient.Models;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

public class SignTests
{
    /// <summary>
    /// The program online against the stand-in CA, trusting its root, with a software token whose
    /// signing key has the certificate the CA issued for it.
    /// </summary>
    private static (OnlineTests.Stand Ca, Window Main, Org.BouncyCastle.X509.X509Certificate Cert, byte[] Csr, string Token) Setup(bool trustRoot = true)
    {
        var ca = OnlineTests.StartCa();
        var main = StartProgram(offline: false);
        if (trustRoot)
            ConfigHelper.UapkiConfig.CertCache!.TrustedCerts = [Convert.ToBase64String(ca.Ca.Root.GetEncoded())];
        // UseTokenFolder reinitialises the library with a fresh token folder. That makes this
        // token the only storage listed, which OpenToken's Single requires.
        string tokens = UseTokenFolder();
        Uapki.ImportCert(ca.Ca.Root.GetEncoded(), false, true);
        string token = Path.Combine(tokens, "token.dat");
        Uapki.OpenStorage(token, "secret-1", true, true);
        Uapki.SelectKey(Uapki.GenerateKey("SIG", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM257PB.Oid(), false));
        byte[] csr = Uapki.GetCsr(Uapki.SignAlgo.Dstu4145);
        var cert = ca.Ca.Issue(csr);
        // The issued certificate is imported while the storage is still open, after SelectKey has
        // chosen the key.
        Uapki.ImportCert(cert.GetEncoded(), true, true);
        // The storage is closed so that Sign starts, as a user would, with nothing open.
        Uapki.CloseStorage();
        // The caller owns the returned Stand and disposes it, as each test does with using var
        // _ca.
        return (ca, main, cert, csr, token);
    }

    /// <summary>Signs the file through the main window's Sign files, as the user sets the window.</summary>
    private static string Sign(Window main, string file, Uapki.SignatureFormat format, bool detached, string? pickSerial = null)
    {
        Click(Button(main, Resources.Main_SignFiles));
        OpenToken(main);
        // A serial is given only when the storage holds more than one signing certificate, which
        // makes the program show a picker first.
        if (pickSerial != null)
        {
            // Several signing certificates: the user picks one.
            var picker = Owned<CertsListWindow>(main);
            var grid = picker.FindControl<DataGrid>("CertsDataGrid")!;
            // SerialNumber is compared as upper-case hex, the form produced by serial() in the
            // revoked-signer test.
            grid.SelectedItem = ((CertsListViewModel)picker.DataContext!).Certificates.Single(c => c.SerialNumber == pickSerial);
            Click(Button(picker, Resources.Certs_BtnSelect));
        }
        var window = Owned<SignFilesWindow>(main);
        var vm = (SignFilesViewModel)window.DataContext!;
        Drop(window, file);
        vm.SelectedSignFormat = format;
        vm.DetachedData = detached;
        Click(Button(window, Resources.Btn_Sign));
        // Signing finishes off the UI thread, so the result box is awaited by running UI jobs
        // instead of being taken at once.
        var box = WaitFor<MessageBoxWindow>(window);
        string text = Text(box);
        box.Close();
        window.Close();
        // Waiting until the storage is closed again lets the next Sign call find the storage
        // dialog, and not an already opened storage.
        Until(() => Uapki.OpenedKeyStorage == null);
        return text;
    }

    private static string Report(Uapki.ValidationResult result)
    {
        var window = new VerifyResultWindow { DataContext = new VerifyResultViewModel(result) };
        window.Show();
        var vm = (VerifyResultViewModel)window.DataContext!;
        // Results with one signature are the only ones passed here, so the first row is picked.
        vm.SelectedRow = vm.Signatures[0];
        Click(Button(window, Resources.VerifyResult_BtnView));
        var details = Owned<SignatureDetailsWindow>(window);
        // The status line comes first, so callers can test it with StartsWith and search the rest
        // with Contains.
        string text = ((SignatureDetailsViewModel)details.DataContext!).Status + "\n" + ((SignatureDetailsViewModel)details.DataContext!).DetailsText;
        details.Close();
        window.Close();
        return text;
    }

    [AvaloniaFact]
    public void Each_format_signs_and_verifies_with_its_time_stamp_where_it_has_one()
    {
        var (ca, main, _, _, _) = Setup();
        using var _ca = ca;
        foreach (var (format, detached, name) in new[] { (Uapki.SignatureFormat.CMS, true, "CMS"), (Uapki.SignatureFormat.CAdES_BES, false, "CAdES-BES"),
            (Uapki.SignatureFormat.CAdES_C, true, "CAdES-C"), (Uapki.SignatureFormat.CAdES_A, false, "CAdES-A") })
        {
            // Each round gets a file in a fresh folder, so one format's .p7s never overwrites
            // another's.
            string file = SaveFile("doc.txt", "Contract text"u8.ToArray());
            // The success message is the box's last line. For one file it reads Msg_SignSuccess
            // formatted with 1.
            Assert.Equal(string.Format(Resources.Msg_SignSuccess, 1), Sign(main, file, format, detached).Split('\n').Last());
            byte[] signature = File.ReadAllBytes(file + ".p7s");
            // A detached signature is checked against the file's bytes. An attached one carries
            // its content, so null is passed.
            var result = Uapki.Verify(signature, detached ? File.ReadAllBytes(file) : null);
            var data = Assert.Single(result.SignatureInfos);
            Assert.Equal(("TOTAL-VALID", name), (data.Status, data.SignatureFormat));
            string report = Report(result);
            Assert.StartsWith(Resources.SigDetails_StatusValid, report);
            Assert.Contains(string.Format(Resources.SigDetails_SignerCN, "SIG"), report);
            // Only CAdES-C and CAdES-A must carry a time stamp whose signature and digest are both
            // VALID. For CMS and CAdES-BES the pattern must fail.
            Assert.Equal(format is Uapki.SignatureFormat.CAdES_C or Uapki.SignatureFormat.CAdES_A, data.SignatureTS is { StatusSignature: "VALID", StatusDigest: "VALID" });
            // A detached signature holds no content; without its file it cannot be checked.
            if (detached)
                Assert.Throws<UapkiException>(() => Uapki.Verify(signature, null));
        }
        // Bytes that are not a signature make Verify throw, and the message contains "no
        // signature".
        Assert.Contains("no signature", Assert.Throws<UapkiException>(() => Uapki.Verify("not signed"u8.ToArray(), null)).Message);
    }

    [AvaloniaFact]
    public void A_changed_file_an_untrusted_root_and_a_revoked_signer_are_reported()
    {
        // With trustRoot false the root is imported but not trusted, so the first report starts
        // with the untrusted-root status.
        var (ca, main, cert, csr, token) = Setup(trustRoot: false);
        using var _ca = ca;
        string file = SaveFile("doc.txt", "Original"u8.ToArray());
        Sign(main, file, Uapki.SignatureFormat.CAdES_BES, true);
        byte[] signature = File.ReadAllBytes(file + ".p7s");

        Assert.StartsWith(Resources.SigDetails_StatusUntrustedRoot, Report(Uapki.Verify(signature, File.ReadAllBytes(file))));
        // Checking the signature against other content fails the message digest, while the
        // signature over the signed attributes still verifies.
        var changed = Uapki.Verify(signature, "Changed"u8.ToArray()).SignatureInfos[0];
        Assert.Equal(("INVALID", "VALID"), (changed.StatusMessageDigest, changed.StatusSignature));
        // The signature is invalid, while its signer's certificate is good.
        Assert.Equal(Resources.SigDetails_StatusInvalid, SignatureDetailsViewModel.GetStatus(changed).Item1);
        // The report is built from the changed file's info alone, so it shows the certificate
        // status for that signature only.
        string report = Report(new Uapki.ValidationResult { SignatureInfos = [changed] });
        Assert.Contains(Resources.SigDetails_CertStatusValid, report);
        Assert.DoesNotContain(Resources.SigDetails_CertStatusNotValid, report);

        ca.Ca.Revoke(cert.SerialNumber);
        // After the revocation, verifying the unchanged file gives TOTAL-FAILED.
        Assert.Equal("TOTAL-FAILED", Uapki.Verify(signature, File.ReadAllBytes(file)).SignatureInfos[0].Status);
        // A new certificate for the same key: signing with the revoked one is refused, with the new one done.
        var renewed = ca.Ca.Issue(csr);
        Uapki.OpenStorage(token, "secret-1", true, false);
        Uapki.ImportCert(renewed.GetEncoded(), true, true);
        Uapki.CloseStorage();
        // Serials are written as upper-case hex to match the list's SerialNumber. For example,
        // serial 255 gives FF.
        string serial(Org.BouncyCastle.X509.X509Certificate c) => c.SerialNumber.ToString(16).ToUpperInvariant();
        // With both certificates on the key, Sign shows the picker; the revoked one makes the box
        // mention "revoked".
        Assert.Contains("revoked", Sign(main, SaveFile("other.txt", "x"u8.ToArray()), Uapki.SignatureFormat.CMS, true, serial(cert)));
        Assert.Equal(string.Format(Resources.Msg_SignSuccess, 1), Sign(main, SaveFile("other.txt", "x"u8.ToArray()), Uapki.SignatureFormat.CMS, true, serial(renewed)).Split('\n').Last());
    }

    [AvaloniaFact]
    public void File_status_tells_not_signed_signed_by_you_and_signed_by_another()
    {
        var (ca, main, cert, _, _) = Setup();
        using var _ca = ca;
        string file = SaveFile("doc.txt", "Text"u8.ToArray());
        // The user's certificate is imported into the certificate cache, so the list holds it next
        // to the root.
        Uapki.ImportCert(cert.GetEncoded(), false, true);
        var mine = Uapki.GetCertsShortInfoList().Single(c => c.SerialNumber == cert.SerialNumber.ToString(16).ToUpperInvariant());
        // The root is the only CA certificate listed, so it serves as the certificate of another
        // signer.
        var other = Uapki.GetCertsShortInfoList().Single(c => c.IsCa == true);
        Assert.Equal(SignedFileHelper.SignatureStatus.NotSigned, SignedFileHelper.GetStatus(file, mine).SignatureStatus);
        // Signing writes the detached file.p7s beside the file, and GetStatus then reads it.
        Sign(main, file, Uapki.SignatureFormat.CMS, true);
        Assert.Equal(SignedFileHelper.SignatureStatus.Signed, SignedFileHelper.GetStatus(file, mine).SignatureStatus);
        Assert.Equal(SignedFileHelper.SignatureStatus.SignedOther, SignedFileHelper.GetStatus(file, other).SignatureStatus);
    }
}
