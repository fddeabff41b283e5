using System.Collections.Generic;
using Org.BouncyCastle.X509;

namespace UapkiNet;

public static partial class Uapki
{
    private static List<(string Id, X509Certificate Cert)> StorageCerts() => throw NotYet("Certificates on a key storage");
    private static AddedCert AddStorageCert(X509Certificate cert, string id) => throw NotYet("Certificates on a key storage");
    private static void RemoveStorageCert(string certId) => throw NotYet("Certificates on a key storage");
}
