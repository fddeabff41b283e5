using System.Collections.Generic;
using System.Threading.Tasks;

namespace UapkiNet;

public static partial class Uapki
{
    // Certificates
    public static List<CertificateShortInfo> GetCertsShortInfoList(bool onStorage = false) => throw NotYet("Certificate list");
    public static CertificateInfo GetCertInfo(string certId) => throw NotYet("Certificate details");
    public static AddedCert? ImportCert(byte[] data, bool onStorage, bool permanent) => throw NotYet("Certificate import");
    public static int ImportCertBundle(byte[] data, bool onStorage = false, bool permanent = true) => throw NotYet("Certificate bundle import");
    public static byte[]? GetCert(string certId) => throw NotYet("Certificate export");
    public static List<string> GetCerts(bool onStorage, List<string> keyIds) => throw NotYet("Certificate search");
    public static void RemoveCert(string certId, bool onStorage, bool permanent) => throw NotYet("Certificate removal");
    public static Task<byte[]?> Cmp(List<string> servers, List<string> keyIds) => throw NotYet("CMP search");
    public static CertStatus VerifyCert(string certId, bool byOcsp) => throw NotYet("Certificate check");

    // CRLs
    public static void ImportCrl(byte[] data, bool permanent) => throw NotYet("CRL import");
    public static List<CrlInfo> GetAllCrls(bool permanent) => throw NotYet("CRL list");
    public static CrlInfo GetCrlInfo(string crlId, bool permanent) => throw NotYet("CRL details");
    public static void RemoveCrl(string crlId, bool permanent) => throw NotYet("CRL removal");

    // Key storage
    public static OpenedStorage? OpenedKeyStorage { get; private set; }
    public static SelectedKeyInfo? SelectedKey { get; private set; }
    public static List<StorageEntry> GetStorages() => throw NotYet("Storage list");
    public static void OpenStorage(string path, string password, bool readWrite, bool create) => throw NotYet("Key storage");
    public static void CloseStorage() { OpenedKeyStorage = null; SelectedKey = null; }
    public static void UpdateKeysInOpenedStorage(bool withCerts) => throw NotYet("Key list");
    public static void SelectKey(string keyId) => throw NotYet("Key selection");
    public static void DeleteKey(Key key) => throw NotYet("Key removal");
    public static string GenerateKey(string label, string application, string algoOid, string paramOid, bool forKeyAgreement) => throw NotYet("Key generation");
    public static byte[] GetCsr(SignAlgo? signAlgo) => throw NotYet("Certificate request");
    public static void ChangePassword(string newPassword) => throw NotYet("Password change");

    // Signing, verifying, encrypting
    public static void SignFiles(string[] files, SignAlgo signAlgo, SignatureFormat format, bool detached, bool includeCert, bool skipCertValidation) => throw NotYet("Signing");
    public static ValidationResult Verify(byte[] signature, byte[]? content) => throw NotYet("Signature check");
    public static byte[] Encrypt(byte[] data, List<string> recipientCertIds, string cipherOid, string kdfOid) => throw NotYet("Encryption");
    public static byte[] Decrypt(byte[] data) => throw NotYet("Decryption");
}
