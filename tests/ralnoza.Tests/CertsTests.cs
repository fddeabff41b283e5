/*
 * Drives the certificate and CRL windows headlessly. Each test builds certificates with a test CA,
 * starts the program and imports them, either by a drop onto the window or straight through the
 * library. It then checks both what the window's view model lists and what the library's cache
 * holds. The helpers open the certificate list from the main window, set the grid's selection, and
 * run a CRL check through the details window, so tests only assert on the resulting message.
 * Certificates are matched to list rows by serial number in upper-case hexadecimal, the form the
 * list shows.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using UapkiClient;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

public class CertsTests
{
    /// <summary>
    /// Makes a certificates-only .p7b: a CMS SignedData with no signer added and an empty content,
    /// so the encoded result carries only the given certificates.
    /// </summary>
    private static byte[] Bundle(params X509Certificate[] certs)
    {
        var generator = new CmsSignedDataGenerator();
        generator.AddCertificates(CollectionUtilities_Store(certs));
        return generator.Generate(new CmsProcessableByteArray([])).GetEncoded();
    }

    /// <summary>
    /// Wraps the array in the store type that CmsSignedDataGenerator.AddCertificates takes.
    /// </summary>
    private static Org.BouncyCastle.Utilities.Collections.IStore<X509Certificate> CollectionUtilities_Store(X509Certificate[] certs) =>
        Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(certs);

    /// <summary>
    /// Clicks the main window's certificates button and returns the window it owns with its view
    /// model; the cast throws if the data context is another type.
    /// </summary>
    private static (CertsListWindow Window, CertsListViewModel Vm) OpenCertificates(Window main)
    {
        Click(Button(main, Resources.Main_CertsOnComputer));
        var window = Owned<CertsListWindow>(main);
        return (window, (CertsListViewModel)window.DataContext!);
    }

    /// <summary>
    /// Makes the grid's selection exactly the given rows by clearing earlier picks first. It then
    /// runs queued dispatcher jobs so the view model has seen the selection before a button is
    /// pressed.
    /// </summary>
    private static void Select(CertsListWindow window, params Uapki.CertificateShortInfo[] certs)
    {
        var grid = window.FindControl<DataGrid>("CertsDataGrid")!;
        grid.SelectedItems.Clear();
        foreach (var c in certs)
            grid.SelectedItems.Add(c);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void Import_by_drop_lists_certificates_and_a_bundle_and_the_type_filter_and_search_narrow_them()
    {
        var ca = new TestPki("Test DSTU CA");
        var ecCa = new TestPki("Test EC CA", dstu: false);
        var user = ca.User("Ivan Petrenko");
        // An OCSP-signing certificate (extended key usage id-kp-OCSPSigning) alongside two CAs
        // gives the type filter three kinds to tell apart.
        var ocsp = ca.Issue(new X509Name("CN=Test OCSP"), TestPki.NewKeys(true).Public, eku: "1.3.6.1.5.5.7.3.9");
        var main = StartProgram();
        var (window, vm) = OpenCertificates(main);
        Assert.Empty(vm.Certificates);

        // Four certificates reach the cache: the user file plus a bundle of two roots and the OCSP
        // certificate.
        Drop(window, SaveFile("user.cer", user.GetEncoded()), SaveFile("cas.p7b", Bundle(ca.Root, ecCa.Root, ocsp)));

        // Only the user certificate shows at first, so the list's starting filter hides CA and
        // OCSP certificates until the filter is changed below.
        Assert.Equal(["Ivan Petrenko"], vm.Certificates.Select(c => c.Subject.CN));
        var shown = vm.Certificates[0];
        // BigInteger.ToString(16) gives lower-case digits without leading zeros, hence
        // ToUpperInvariant: a serial of 255 is expected as "FF".
        Assert.Equal(("Test DSTU CA", user.SerialNumber.ToString(16).ToUpperInvariant(), "DSTU 4145 M257 (PB)"), (shown.Issuer.CN, shown.SerialNumber, shown.Algorithm));
        Assert.Equal(["DigitalSignature", "NonRepudiation"], shown.KeyUsage.Bits);
        vm.SelectedFilter = Resources.Certs_FilterCa;
        Assert.Equal(["Test DSTU CA", "Test EC CA"], vm.Certificates.Select(c => c.Subject.CN));
        vm.SelectedFilter = Resources.Certs_FilterOcsp;
        Assert.Equal(["Test OCSP"], vm.Certificates.Select(c => c.Subject.CN));
        vm.SelectedFilter = Resources.Certs_FilterAll;
        // All four: one user, two CAs, one OCSP.
        Assert.Equal(4, vm.Certificates.Count);
        // Search ignores case, and it applies on top of the All filter: "ec ca" matches only "Test
        // EC CA".
        vm.SearchString = "ec ca";
        Assert.Equal(["Test EC CA"], vm.Certificates.Select(c => c.Subject.CN));
        // This value is in no common name, so the search also covers other fields of the user
        // certificate.
        vm.SearchString = "NTRUA-1234";
        Assert.Equal(["Ivan Petrenko"], vm.Certificates.Select(c => c.Subject.CN));
        // The cache keeps them across runs, and hands back what was imported.
        Assert.Equal(4, Uapki.GetCertsShortInfoList().Count);
        // The cache returns the imported DER bytes unchanged, under the id the list row carries.
        Assert.Equal(user.GetEncoded(), Uapki.GetCert(shown.CertId));
        window.Close();
    }

    [AvaloniaFact]
    public void View_lists_every_field_the_certificate_carries_and_shows_the_selected_value()
    {
        var ca = new TestPki("Test DSTU CA");
        var user = ca.User("Ivan Petrenko", ocspUrl: "http://127.0.0.1:9/ocsp");
        var main = StartProgram();
        var (window, vm) = OpenCertificates(main);
        Drop(window, SaveFile("user.cer", user.GetEncoded()));
        Select(window, vm.Certificates[0]);

        Click(Button(window, Resources.Certs_BtnView));
        var details = Owned<CertificateDetailsWindow>(window);
        var dvm = (CertificateDetailsViewModel)details.DataContext!;
        // ToDictionary throws on a repeated field name, so each field must appear exactly once in
        // the details grid.
        var rows = dvm.ExtensionsForDataGrid.ToDictionary(r => r.FieldName, r => r.ValueText);
        Assert.Equal("V3", rows[Resources.Version]);
        Assert.Equal("DSTU 4145 with GOST 34.311", rows[Resources.SignAlgo]);
        Assert.Equal("1234567890", rows[Resources.DRFO]);
        Assert.Equal("12345678", rows[Resources.EDRPOU]);
        Assert.Equal("M257 (PB)", rows[Resources.PublicKeyParameters]);
        // Key usage shows one localised bit name per line, joined by a newline.
        Assert.Equal(Resources.DigitalSignature + "\n" + Resources.NonRepudiation, rows[Resources.KeyUsage]);
        Assert.Equal(ca.CrlUrl, rows[Resources.CRLDistributionPoints]);
        Assert.Equal("http://127.0.0.1:9/ocsp", rows[Resources.OcspAccessInfo]);
        Assert.Contains(Resources.SubjectTypeEndEntity, rows[Resources.BasicConstraints]);
        Assert.Contains("QcSSCD", rows[Resources.QualifiedStatementInfo]);
        // The key id is expected as upper-case hex with no separators, the form
        // Convert.ToHexString writes.
        Assert.Equal(CertParserHex(user), rows[Resources.SubjectKeyId]);

        // Selecting the Subject row and running dispatcher jobs puts its value into the window's
        // text box; Single fails if there is none or more than one.
        dvm.SelectedExtensionItem = dvm.ExtensionsForDataGrid.First(r => r.FieldName == Resources.Subject);
        Dispatcher.UIThread.RunJobs();
        var valueBox = details.GetVisualDescendants().OfType<TextBox>().Single();
        Assert.Contains("CN=Ivan Petrenko", valueBox.Text);
        details.Close();
    }

    /// <summary>
    /// Parses the SubjectKeyIdentifier extension with BouncyCastle and writes its key id as hex, so
    /// the details window is checked against a separate parse.
    /// </summary>
    private static string CertParserHex(X509Certificate cert) =>
        Convert.ToHexString(SubjectKeyIdentifier.GetInstance(Org.BouncyCastle.X509.Extension.X509ExtensionUtilities.FromExtensionValue(
            cert.GetExtensionValue(X509Extensions.SubjectKeyIdentifier))).GetKeyIdentifier());

    [AvaloniaFact]
    public void Delete_removes_the_selected_certificates_from_the_cache()
    {
        var ca = new TestPki("Test DSTU CA");
        var main = StartProgram();
        var (window, vm) = OpenCertificates(main);
        Drop(window, SaveFile("a.cer", ca.User("A").GetEncoded()), SaveFile("b.cer", ca.User("B").GetEncoded()), SaveFile("c.cer", ca.User("C").GetEncoded()));
        // The first and third rows; this relies on the list showing A, B and C in drop order.
        Select(window, vm.Certificates[0], vm.Certificates[2]);

        Click(Button(window, Resources.Certs_BtnDelete));

        // Delete updates both the open list and the library's cache.
        Assert.Equal(["B"], vm.Certificates.Select(c => c.Subject.CN));
        Assert.Equal(["B"], Uapki.GetCertsShortInfoList().Select(c => c.Subject.CN));
        window.Close();
    }

    [AvaloniaFact]
    public void Importing_a_file_that_is_not_a_certificate_shows_the_library_error_and_imports_nothing()
    {
        var main = StartProgram();
        var (window, vm) = OpenCertificates(main);
        // Forgets windows opened so far, so the Single below sees only what this drop opened.
        Opened.Clear();

        Drop(window, SaveFile("notes.cer", "just some text"u8.ToArray()));

        var box = Opened.OfType<MessageBoxWindow>().Single();
        Assert.Equal(Resources.Msg_CryptoLibError, box.Title);
        // The box carries the program's library-error caption as its title and the library's own
        // message as its text.
        Assert.Contains("not a certificate", Text(box));
        Assert.Empty(vm.Certificates);
        box.Close();
        window.Close();
    }

    /// <summary>
    /// Runs a CRL check on one certificate through the list and details windows, then closes all
    /// three windows so it can be called again on the same main window. It returns the message box
    /// title and text joined by a newline, so callers can test the start and end separately.
    /// </summary>
    private static string VerifyByCrl(Window main, X509Certificate cert)
    {
        var (window, vm) = OpenCertificates(main);
        // All makes sure the certificate is listed whatever filter the list starts on.
        vm.SelectedFilter = Resources.Certs_FilterAll;
        Select(window, vm.Certificates.Single(c => c.SerialNumber == cert.SerialNumber.ToString(16).ToUpperInvariant()));
        Click(Button(window, Resources.Certs_BtnView));
        var details = Owned<CertificateDetailsWindow>(window);
        Click(Button(details, Resources.CertDetails_BtnVerifyCrl));
        var box = WaitFor<MessageBoxWindow>(details);
        string text = box.Title + "\n" + Text(box);
        box.Close();
        details.Close();
        window.Close();
        return text;
    }

    [AvaloniaFact]
    public void Verify_by_crl_tells_good_revoked_with_time_and_reason_and_expired()
    {
        var ca = new TestPki("Test DSTU CA");
        var good = ca.User("Good User");
        var revoked = ca.User("Revoked User");
        // A notAfter one day in the past makes this certificate already expired.
        var expired = ca.User("Old User", notAfter: DateTime.UtcNow.AddDays(-1));
        ca.Revoke(revoked);
        var main = StartProgram();
        // These go straight into the library instead of through drops; the root is needed, since
        // without it the check fails on the issuer (see the next test).
        Uapki.ImportCert(ca.Root.GetEncoded(), false, true);
        foreach (var c in new[] { good, revoked, expired })
            Uapki.ImportCert(c.GetEncoded(), false, true);
        // The CRL is built after Revoke, so it lists the revoked certificate.
        Uapki.ImportCrl(ca.Crl().GetEncoded(), true);

        string goodText = VerifyByCrl(main, good);
        Assert.StartsWith(Resources.CertDetails_StatusTitle, goodText);
        Assert.EndsWith(Resources.CertDetails_CrlStatusPrefix + Resources.CertDetails_StatusGood, goodText);
        string text = VerifyByCrl(main, revoked);
        Assert.Contains(Resources.CertDetails_CrlStatusPrefix + Resources.CertDetails_StatusRevoked, text);
        Assert.Contains(string.Format(Resources.CertDetails_RevocationReason, "keyCompromise"), text);
        // Only date and hour are compared, against one hour before now, so minutes and seconds of
        // the revocation time play no part.
        Assert.Contains(string.Format(Resources.CertDetails_RevocationTime, DateTime.UtcNow.AddHours(-1).ToString("dd.MM.yyyy HH")), text);
        Assert.Contains(Resources.CertDetails_StatusExpired, VerifyByCrl(main, expired));
    }

    [AvaloniaFact]
    public void Crl_check_rules_bad_signature_missing_crl_and_unknown_issuer()
    {
        var ca = new TestPki("Test DSTU CA");
        // Same issuer name, different keys: its CRL matches by name but not by signature.
        var impostor = new TestPki("Test DSTU CA");
        var user = ca.User("User");
        StartProgram();
        string id = Uapki.ImportCert(user.GetEncoded(), false, true)!.CertId;

        // With no CA root in the cache, the check throws an error that mentions the issuer.
        Assert.Contains("issuer", Assert.Throws<UapkiException>(() => Uapki.VerifyCert(id, false)).Message);
        Uapki.ImportCert(ca.Root.GetEncoded(), false, true);
        // Offline, the CRL at the distribution point is not fetched.
        Assert.Contains("No CRL", Assert.Throws<UapkiException>(() => Uapki.VerifyCert(id, false)).Message);
        impostor.Revoke(user);
        Uapki.ImportCrl(impostor.Crl().GetEncoded(), true);
        // A CRL signed by the wrong key does not throw; the status reports SignatureValid false
        // instead.
        var status = Uapki.VerifyCert(id, false);
        Assert.False(status.SignatureValid);
        // An ECDSA issuer's CRL is checked the same way.
        var ecCa = new TestPki("Test EC CA", dstu: false);
        var ecUser = ecCa.User("EC User", dstu: false);
        Uapki.ImportCert(ecCa.Root.GetEncoded(), false, true);
        string ecId = Uapki.ImportCert(ecUser.GetEncoded(), false, true)!.CertId;
        Uapki.ImportCrl(ecCa.Crl().GetEncoded(), true);
        // Status and signature flag come from two separate VerifyCert calls; with its own CA's CRL
        // the EC certificate is good and the signature valid.
        Assert.Equal((Uapki.CertStatusCode.Good, true), (Uapki.VerifyCert(ecId, false).Status, Uapki.VerifyCert(ecId, false).SignatureValid));
    }

    [AvaloniaFact]
    public void Crls_import_by_drop_view_with_serial_filter_and_delete()
    {
        var ca = new TestPki("Test DSTU CA");
        var first = ca.User("A");
        var second = ca.User("B");
        ca.Revoke(first);
        ca.Revoke(second, Org.BouncyCastle.Asn1.X509.CrlReason.Superseded);
        var main = StartProgram();
        Click(Button(main, Resources.Main_Crls));
        var window = Owned<CrlsListWindow>(main);
        var vm = (CrlsListViewModel)window.DataContext!;

        Drop(window, SaveFile("ca.crl", ca.Crl(7).GetEncoded()));

        var crl = Assert.Single(vm.Crls);
        // CRL number 7 shows as the raw string "7"; a full CRL has no delta indicator, so that
        // field is null.
        Assert.Equal(("Test DSTU CA", "7", 2, null), (crl.Issuer.CN, crl.CrlNumberRaw, crl.CountRevokedCerts, crl.DeltaCrlIndicatorRaw));
        vm.SelectedCrl = crl;
        Click(Button(window, Resources.Crls_View));
        var details = Owned<CrlDetailsWindow>(window);
        var dvm = (CrlDetailsViewModel)details.DataContext!;
        Assert.Contains(dvm.CrlFields, f => f.Field == Resources.Issuer && f.Value.Contains("CN=Test DSTU CA"));
        Assert.Equal(string.Format(Resources.Crl_RevokedCertsHeader, 2), dvm.RevokedCertsHeader);
        // A lower-case hex serial still finds the entry, so the revoked-list search ignores case.
        dvm.SearchString = second.SerialNumber.ToString(16).ToLowerInvariant();
        var entry = Assert.Single(dvm.FilteredRevokedCerts);
        Assert.Equal("superseded", entry.CrlReasonRaw);
        details.Close();

        // Deleting the selected CRL empties both the list and the library's CRL store.
        Click(Button(window, Resources.Crls_Delete));
        Assert.Empty(vm.Crls);
        Assert.Empty(Uapki.GetAllCrls(true));
        window.Close();
    }
}
