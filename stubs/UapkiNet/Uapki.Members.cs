using System.Collections.Generic;
using System.Threading.Tasks;

namespace UapkiNet;

public static partial class Uapki
{
    public static OpenedStorage? OpenedKeyStorage { get; private set; }
    public static SelectedKeyInfo? SelectedKey { get; private set; }

    // Signing, verifying, encrypting
    public static byte[] Encrypt(byte[] data, List<string> recipientCertIds, string cipherOid, string kdfOid) => throw NotYet("Encryption");
    public static byte[] Decrypt(byte[] data) => throw NotYet("Decryption");
}
