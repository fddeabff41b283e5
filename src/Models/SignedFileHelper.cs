using System;
using System.IO;
using System.Linq;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.Models;

/// <summary>
/// Tells whether a file carries a signature (the file itself, or FILE.p7s beside it) and whether
/// one of its signers holds the given certificate.
/// </summary>
internal static class SignedFileHelper
{
    internal enum SignatureStatus
    {
        NotSigned,
        SignedOther,
        Signed,
        SignedTooBig,
    }

    internal record FileStatus(SignatureStatus SignatureStatus);

    /// <summary>Files larger than this are too big to check.</summary>
    internal const long MaxCheckedSize = 64L * 1024 * 1024;

    internal static FileStatus GetStatus(string path, CertificateShortInfo cert)
    {
        if (new FileInfo(path).Length > MaxCheckedSize)
        {
            return new(SignatureStatus.SignedTooBig);
        }
        string detached = path + ".p7s";
        bool hasDetached = File.Exists(detached);
        try
        {
            ValidationResult result = hasDetached
                ? Uapki.Verify(File.ReadAllBytes(detached), File.ReadAllBytes(path))
                : Uapki.Verify(File.ReadAllBytes(path), null);
            return new(result.SignatureInfos.Any(s => s.SignerCertId == cert.CertId)
                ? SignatureStatus.Signed
                : SignatureStatus.SignedOther);
        }
        catch (Exception)
        {
            return new(SignatureStatus.NotSigned);
        }
    }
}
