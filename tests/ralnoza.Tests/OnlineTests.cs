/*
 * Runs the program against a CA server that each test starts in a fresh folder on a free loopback
 * port. StartCa picks the port, starts the server, and writes app.json with the server's bundle,
 * version and CMP addresses. It returns a Stand, and disposing the Stand stops the server and
 * rewrites app.json with empty addresses. Every test opens the Stand with using before it calls
 * StartProgram, so later tests find no live addresses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CaServer;
using Microsoft.AspNetCore.Builder;
using Org.BouncyCastle.X509;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

/// <summary>The program against the stand-in CA server, started on a free 127.0.0.1 port.</summary>
public class OnlineTests
{
    /// <summary>
    /// Holds the running server, the object from Ca.Open, the base URL and the server's folder;
    /// disposal is its only behaviour.
    /// </summary>
    internal sealed record Stand(WebApplication App, Ca Ca, string Url, string Dir) : IDisposable
    {
        public void Dispose()
        {
            // StopAsync runs on a pool thread through Task.Run, so its continuations never need
            // the UI thread that blocks here.
            System.Threading.Tasks.Task.Run(() => App.StopAsync()).GetAwaiter().GetResult();
            // With no arguments, WriteAppJson writes app.json with empty addresses again, so the
            // next test cannot reach this stopped server.
            WriteAppJson();
        }
    }

    internal static Stand StartCa()
    {
        // Binding to port 0 lets the system choose a free port; the listener is read and stopped
        // only so the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The folder has a new GUID name under Home, so each server starts with its own files.
        string dir = Path.Combine(Home, "ca", Guid.NewGuid().ToString("N"));
        var app = System.Threading.Tasks.Task.Run(() => Server.StartAsync(dir, port)).GetAwaiter().GetResult();
        string url = $"http://127.0.0.1:{port}";
        WriteAppJson(url + "/CACertificates.p7b", url + "/latest-version.json", url + "/cmp");
        return new Stand(app, Ca.Open(dir, url), url, dir);
    }

    [AvaloniaFact]
    public void At_start_the_ca_bundle_is_imported_once_while_unchanged_and_not_offline()
    {
        using var ca = StartCa();
        StartProgram(offline: true);
        // The condition is never true, so this waits the full second: 1000 / 20 gives 50 rounds,
        // each sleeping 20 ms and then running UI jobs. That gives an offline start time to import
        // something if it ever did.
        Until(() => false, 1000);
        Assert.Empty(Uapki.GetCertsShortInfoList());

        StartProgram(offline: false);
        // After an online start the CA bundle is fetched in the background, so the test polls
        // until all three certificates are listed.
        Until(() => Uapki.GetCertsShortInfoList().Count == 3);
        Assert.Equal(["Stand-in DSTU CA", "Stand-in OCSP", "Stand-in TSP"], Uapki.GetCertsShortInfoList().Select(c => c.Subject.CN));
        // The tag file sits beside the cached bundle, in the certificate cache's p7b.cache folder.
        string tag = Path.Combine(ConfigHelper.UapkiConfig.CertCache!.Path, "p7b.cache", "CACertificates.p7b.tag");
        Until(() => File.Exists(tag));
        Assert.True(File.Exists(tag));
        // While the bundle's ETag is unchanged, the next start downloads nothing.
        foreach (var c in Uapki.GetCertsShortInfoList())
            Uapki.RemoveCert(c.CertId, false, true);
        // Restart keeps the current user.json, with the same caches and online setting, so the tag
        // file written above is still there.
        Restart();
        Until(() => false, 1000);
        Assert.Empty(Uapki.GetCertsShortInfoList());
    }

    [AvaloniaFact]
    public void Update_prompt_asks_for_a_newer_version_and_yes_opens_its_page()
    {
        using var ca = StartCa();
        // The $$ raw string makes {{ca.Url}} an interpolation and leaves the JSON's single braces
        // literal. The server serves this file from its folder.
        File.WriteAllText(Path.Combine(ca.Dir, "latest-version.json"), $$"""{"version":"9.1","description":"New","url":"{{ca.Url}}/download"}""");
        string opened = Path.Combine(Home, "update-opened.txt");
        string bin = Directory.CreateDirectory(Path.Combine(Home, "bin-update")).FullName;
        // A shell script named xdg-open writes its first argument to the file. Its mode bits make
        // it executable.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        string path = Environment.GetEnvironmentVariable("PATH")!;
        // Putting the folder first in PATH means this script is found before any other xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            // Clearing Opened keeps only the windows this start opens, so Single below fails if
            // two prompts appear.
            Opened.Clear();
            StartProgram(offline: false);
            // A main window polls for the prompt (one an earlier test left open may be first to).
            Until(() => Opened.OfType<MessageBoxYesNoWindow>().Any());
            var prompt = Opened.OfType<MessageBoxYesNoWindow>().Single();
            Assert.Contains("9.1", Text(prompt));
            Click(Button(prompt, Resources.Btn_Yes));
            Until(() => File.Exists(opened));
            Assert.Equal(ca.Url + "/download", File.ReadAllText(opened).Trim());
        }
        finally
        {
            // PATH is restored in finally, so it is reset even when an assertion above fails.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        File.WriteAllText(Path.Combine(ca.Dir, "latest-version.json"), """{"version":"1.0.0","url":"x"}""");
        // CheckForUpdatesAsync is run directly, without a program start. Version 1.0.0 gives no
        // UpdateInfo, so it is not taken as newer.
        System.Threading.Tasks.Task.Run(UpdateChecker.CheckForUpdatesAsync).GetAwaiter().GetResult();
        Assert.Null(UpdateChecker.UpdateInfo);
    }

    [AvaloniaFact]
    public void Search_and_import_finds_the_issued_certificates_of_the_storages_keys()
    {
        using var ca = StartCa();
        var main = StartProgram(offline: false);
        // A new file name means OpenStorage works on a storage that no earlier test touched.
        string token = Path.Combine(Home, "search-" + Guid.NewGuid().ToString("N") + ".dat");
        Uapki.OpenStorage(token, "secret-1", true, true);
        string signId = Uapki.GenerateKey("SIG", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM257PB.Oid(), false);
        // The last argument is true only for this KEP key. No certificate is issued for it, so it
        // should stay without an owner.
        Uapki.GenerateKey("KEP", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM431PB.Oid(), true);
        Uapki.SelectKey(signId);
        // Only the selected SIG key's request reaches the CA, so the search finds exactly one
        // certificate.
        ca.Ca.Issue(Uapki.GetCsr(Uapki.SignAlgo.Dstu4145));

        var window = new CertsListWindow { DataContext = new CertsListViewModel(Resources.Main_CertsOnStorage, true) };
        window.Show(main);
        var vm = (CertsListViewModel)window.DataContext!;
        Assert.Empty(vm.Certificates);
        Click(Button(window, Resources.Certs_BtnSearchImport));
        Until(() => vm.Certificates.Count > 0);

        Assert.Equal(["SIG"], vm.Certificates.Select(c => c.Subject.CN));
        // Reopening the storage reads the keys back from the file, which shows that the import
        // wrote the owner beside the SIG key and left the KEP key's owner empty.
        Uapki.OpenStorage(token, "secret-1", false, false);
        Assert.Equal(["SIG", ""], Uapki.OpenedKeyStorage!.Storage.Keys!.Select(k => k.Owner));
        // A key id no server knows brings nothing.
        Assert.Null(System.Threading.Tasks.Task.Run(() => Uapki.Cmp([ca.Url + "/cmp"], ["00112233"])).GetAwaiter().GetResult());
        window.Close();
    }

    /// <summary>
    /// Opens the certificate's details window, asks for an OCSP check, waits for the message box
    /// that the check shows off the UI thread, then closes both windows and returns the box's text.
    /// </summary>
    private static string VerifyByOcsp(Window main, string certId)
    {
        var details = new CertificateDetailsWindow { DataContext = new CertificateDetailsViewModel(Uapki.GetCertInfo(certId)) };
        details.Show(main);
        Click(Button(details, Resources.CertDetails_BtnVerifyOcsp));
        var box = WaitFor<MessageBoxWindow>(details);
        string text = Text(box);
        box.Close();
        details.Close();
        return text;
    }

    [AvaloniaFact]
    public void Verify_by_ocsp_tells_good_then_revoked_and_flags_a_responder_the_issuer_did_not_sign()
    {
        using var ca = StartCa();
        var main = StartProgram(offline: false);
        // The CA's root is imported first, so the library can check the issued certificate and its
        // OCSP answers against it.
        Uapki.ImportCert(ca.Ca.Root.GetEncoded(), false, true);
        Uapki.OpenStorage(Path.Combine(Home, "ocsp-" + Guid.NewGuid().ToString("N") + ".dat"), "secret-1", true, true);
        Uapki.SelectKey(Uapki.GenerateKey("SIG", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM257PB.Oid(), false));
        var cert = ca.Ca.Issue(Uapki.GetCsr(Uapki.SignAlgo.Dstu4145));
        string id = Uapki.ImportCert(cert.GetEncoded(), false, true)!.CertId;

        Assert.EndsWith(Resources.CertDetails_OcspStatusPrefix + Resources.CertDetails_StatusGood, VerifyByOcsp(main, id));
        ca.Ca.Revoke(cert.SerialNumber);
        // After Revoke for this serial, the same check reports the status and the reason.
        string revoked = VerifyByOcsp(main, id);
        Assert.Contains(Resources.CertDetails_OcspStatusPrefix + Resources.CertDetails_StatusRevoked, revoked);
        Assert.Contains("keyCompromise", revoked);

        // An OCSP certificate of another CA: its answer's signature does not count.
        string otherDir = Path.Combine(Home, "ca", Guid.NewGuid().ToString("N"));
        Ca.Open(otherDir, ca.Url);
        // Passing true to File.Copy overwrites the server's responder files. The next check then
        // gets an answer signed by a key this issuer did not certify.
        foreach (string f in new[] { "ocsp.cer", "ocsp.key" })
            File.Copy(Path.Combine(otherDir, f), Path.Combine(ca.Dir, f), true);
        Assert.Contains(Resources.CertDetails_OcspSignatureInvalid, VerifyByOcsp(main, id));
    }
}
