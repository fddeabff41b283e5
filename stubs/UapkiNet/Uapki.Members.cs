using System.Collections.Generic;
using System.Threading.Tasks;

namespace UapkiNet;

public static partial class Uapki
{
    public static Task<byte[]?> Cmp(List<string> servers, List<string> keyIds) => throw NotYet("CMP search");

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
