/*
 * Encrypts files through the encrypt window for chosen recipients, then decrypts the results
 * straight through the library. The tests check that each recipient's key opens the file, and that
 * a foreign key, a changed byte and plain data are refused. Recipient builds a key storage and a
 * certificate issued by a local test CA. Encrypt drives the window and its certificate picker.
 * Decrypt opens one storage and always closes it again, so no storage stays open between steps.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

public class EncryptTests
{
    /// <summary>A key storage with a key-agreement key whose certificate the stand-in CA issued; the certificate is also on this computer.</summary>
    private static (string Storage, string CertSerial) Recipient(OnlineTests.Stand ca, string name)
    {
        // A new Guid in "N" form, 32 hex digits, gives each recipient its own storage file.
        string path = Path.Combine(Home, "enc-" + Guid.NewGuid().ToString("N") + ".dat");
        Uapki.OpenStorage(path, "secret-1", true, true);
        Uapki.SelectKey(Uapki.GenerateKey(name, "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM431PB.Oid(), true));
        // GetCsr takes no key argument and comes after SelectKey, so the request is for the key
        // just generated.
        var cert = ca.Ca.Issue(Uapki.GetCsr(Uapki.SignAlgo.Dstu4145));
        Uapki.ImportCert(cert.GetEncoded(), true, true);
        Uapki.ImportCert(cert.GetEncoded(), false, true);
        Uapki.CloseStorage();
        // The serial is returned in upper-case hex, the form the picker's rows show and Encrypt
        // matches against.
        return (path, cert.SerialNumber.ToString(16).ToUpperInvariant());
    }

    /// <summary>Encrypts the file through the main window's Encrypt files for these recipients.</summary>
    private static string Encrypt(Window main, string file, string cipher, params string[] serials)
    {
        Click(Button(main, Resources.Main_EncryptFiles));
        var window = Owned<EncryptFilesWindow>(main);
        var vm = (EncryptFilesViewModel)window.DataContext!;
        Drop(window, file);
        // The window opens with Kalyna selected in the cipher list.
        Assert.Equal(Resources.Encrypt_AlgoKalyna, ((EncryptFilesViewModel.EncryptAlgoItem)window.GetVisualDescendants().OfType<ComboBox>().Single().SelectedItem!).DisplayName);
        // The window starts on Kalyna, so the chosen cipher replaces it before encrypting.
        vm.SelectedEncryptAlgo = vm.EncryptAlgos.Single(a => a.DisplayName == cipher);
        Click(Button(window, Resources.Encrypt_BtnEncrypt));
        var picker = Owned<CertsListWindow>(window);
        var grid = picker.FindControl<DataGrid>("CertsDataGrid")!;
        // Selects every listed certificate whose serial was given; a serial with no row is skipped
        // without error.
        foreach (var c in ((CertsListViewModel)picker.DataContext!).Certificates.Where(c => serials.Contains(c.SerialNumber)))
            grid.SelectedItems.Add(c);
        Click(Button(picker, Resources.Certs_BtnSelect));
        // The result box is waited for, and exactly one file must end with the done status.
        var box = WaitFor<MessageBoxWindow>(window);
        string text = Text(box);
        box.Close();
        Assert.Equal(Resources.Encrypt_StatusDone, vm.Files.Single().Status);
        window.Close();
        return text;
    }

    private static byte[] Decrypt(string storage, byte[] data)
    {
        // Each storage here has one key with one certificate; Single throws otherwise.
        Uapki.OpenStorage(storage, "secret-1", false, false);
        try
        {
            var key = Uapki.OpenedKeyStorage!.Storage.Keys!.Single();
            Uapki.SelectKey(key.Id, key.Certs!.Single().CertId);
            return Uapki.Decrypt(data);
        }
        finally
        {
            // Closing in finally lets a refused decryption still leave the next storage free to
            // open.
            Uapki.CloseStorage();
        }
    }

    [AvaloniaFact]
    public void Files_encrypted_for_two_recipients_decrypt_with_each_in_both_ciphers()
    {
        using var ca = OnlineTests.StartCa();
        var main = StartProgram();
        var first = Recipient(ca, "First");
        var second = Recipient(ca, "Second");
        foreach (string cipher in new[] { Resources.Encrypt_AlgoKalyna, Resources.Encrypt_AlgoGost })
        {
            // A new plain file each round, since the encrypted copy is written beside it with .p7e
            // added.
            string file = SaveFile("secret.txt", "Tender offer: 1 000 000 UAH"u8.ToArray());
            Assert.EndsWith(string.Format(Resources.Msg_EncryptionSuccess, 1), Encrypt(main, file, cipher, first.CertSerial, second.CertSerial));
            byte[] encrypted = File.ReadAllBytes(file + ".p7e");
            Assert.Equal(File.ReadAllBytes(file), Decrypt(first.Storage, encrypted));
            Assert.Equal(File.ReadAllBytes(file), Decrypt(second.Storage, encrypted));
        }
    }

    [AvaloniaFact]
    public void A_file_for_other_recipients_and_a_changed_file_are_refused()
    {
        using var ca = OnlineTests.StartCa();
        var main = StartProgram();
        var recipient = Recipient(ca, "Recipient");
        var other = Recipient(ca, "Other");
        string file = SaveFile("secret.txt", "For the recipient only"u8.ToArray());
        Encrypt(main, file, Resources.Encrypt_AlgoKalyna, recipient.CertSerial);
        byte[] encrypted = File.ReadAllBytes(file + ".p7e");

        // A key the file was not encrypted for gets its own message.
        Assert.Contains("not encrypted for this key", Assert.Throws<UapkiException>(() => Decrypt(other.Storage, encrypted)).Message);
        // The wrapped content key sits just before the content's algorithm: change one of its bytes.
        byte[] changed = (byte[])encrypted.Clone();
        int at = encrypted.AsSpan().IndexOf(new Org.BouncyCastle.Asn1.DerObjectIdentifier("1.2.804.2.1.1.1.1.1.3.3.2").GetEncoded()) - 20;
        // XOR with 0xFF flips all eight bits of that one byte, so only that byte differs from the
        // original.
        changed[at] ^= 0xFF;
        Assert.Contains("damaged", Assert.Throws<UapkiException>(() => Decrypt(recipient.Storage, changed)).Message);
        // Bytes that are not an encrypted message at all get a third, separate message.
        Assert.Contains("not encrypted data", Assert.Throws<UapkiException>(() => Decrypt(recipient.Storage, "plain"u8.ToArray())).Message);
    }

    [AvaloniaFact]
    public void Decrypt_with_a_storage_that_has_no_key_agreement_certificate_says_so()
    {
        var main = StartProgram();
        Uapki.OpenStorage(Path.Combine(UseTokenFolder(), "t.dat"), "secret-1", true, true);
        // No certificate is imported for this key, so the storage has no key-agreement certificate
        // to decrypt with.
        Uapki.GenerateKey("KEP", "test", Uapki.KeyAlgo.Dstu4145.Oid(), Uapki.KeyParameter.DstuM431PB.Oid(), true);
        Uapki.CloseStorage();
        Click(Button(main, Resources.Main_DecryptFiles));
        OpenToken(main);
        var box = Owned<MessageBoxWindow>(main);
        Assert.Contains(Resources.Msg_NoDecryptCerts, Text(box));
        box.Close();
    }
}
