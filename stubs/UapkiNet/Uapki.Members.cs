using System.Collections.Generic;
using System.Threading.Tasks;

namespace UapkiNet;

public static partial class Uapki
{
    public static OpenedStorage? OpenedKeyStorage { get; private set; }
    public static SelectedKeyInfo? SelectedKey { get; private set; }

    // Signing, verifying, encrypting
    public static void SignFiles(string[] files, SignAlgo signAlgo, SignatureFormat format, bool detached, bool includeCert, bool skipCertValidation) => throw NotYet("Signing");
    public static ValidationResult Verify(byte[] signature, byte[]? content) => throw NotYet("Signature check");
    public static byte[] Encrypt(byte[] data, List<string> recipientCertIds, string cipherOid, string kdfOid) => throw NotYet("Encryption");
    public static byte[] Decrypt(byte[] data) => throw NotYet("Decryption");
}
