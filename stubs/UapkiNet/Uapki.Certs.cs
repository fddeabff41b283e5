using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace UapkiNet;

/// <summary>
/// The certificate cache (files CERTID.cer under CertCache.Path), the CRL cache (CRLID.crl under
/// CrlCache.Path), the trusted roots, and the revocation checks. Items imported as not permanent
/// live only in memory for this run.
/// </summary>
public static partial class Uapki
{
    private static readonly Dictionary<string, X509Certificate> _sessionCerts = [];
    private static readonly Dictionary<string, X509Crl> _sessionCrls = [];
    private static readonly HashSet<string> _trustedIds = [];
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private static string CertDir => _config.CertCache?.Path is { Length: > 0 } p ? p : throw new UapkiException("No certificate cache folder is set.");
    private static string CrlDir => _config.CrlCache?.Path is { Length: > 0 } p ? p : throw new UapkiException("No CRL cache folder is set.");

    internal static string IdOf(byte[] der) => Convert.ToHexString(SHA1.HashData(der));

    /// <summary>The trusted roots go into the certificate cache, so they are listed and can be chain ends.</summary>
    private static void LoadTrustedCerts()
    {
        _trustedIds.Clear();
        foreach (string b64 in _config.CertCache?.TrustedCerts ?? [])
        {
            try
            {
                var cert = ParseCert(Convert.FromBase64String(b64));
                _trustedIds.Add(ImportCert(cert.GetEncoded(), false, true)!.CertId);
            }
            catch (Exception) { }
        }
    }

    private static X509Certificate ParseCert(byte[] data)
    {
        try
        {
            return new X509CertificateParser().ReadCertificate(data) ?? throw new UapkiException("The data is not a certificate.");
        }
        catch (Exception e) when (e is not UapkiException)
        {
            throw new UapkiException("The data is not a certificate: " + e.Message, e);
        }
    }

    private static IEnumerable<(string Id, T Item)> ReadDir<T>(string dir, string ext, Func<byte[], T?> parse) where T : class
    {
        if (!Directory.Exists(dir))
            yield break;
        foreach (string file in Directory.GetFiles(dir, "*" + ext).Order())
        {
            T? item = null;
            try { item = parse(File.ReadAllBytes(file)); } catch (Exception) { }
            if (item != null)
                yield return (Path.GetFileNameWithoutExtension(file), item);
        }
    }

    /// <summary>Every certificate the computer's cache holds, or the opened storage's.</summary>
    private static List<(string Id, X509Certificate Cert)> Certs(bool onStorage)
    {
        if (onStorage)
            return StorageCerts();
        return [.. ReadDir(CertDir, ".cer", d => new X509CertificateParser().ReadCertificate(d))
            .Concat(_sessionCerts.Select(p => (p.Key, p.Value)))];
    }

    private static X509Certificate FindCert(string certId) =>
        Certs(false).Concat(OpenedKeyStorage != null ? StorageCerts() : []).FirstOrDefault(c => c.Id == certId).Cert
            ?? throw new UapkiException($"Certificate {certId} was not found.");

    public static AddedCert? ImportCert(byte[] data, bool onStorage, bool permanent)
    {
        var cert = ParseCert(data);
        string id = IdOf(cert.GetEncoded());
        if (onStorage)
            return AddStorageCert(cert, id);
        bool unique = Certs(false).All(c => c.Id != id);
        if (permanent)
        {
            Directory.CreateDirectory(CertDir);
            File.WriteAllBytes(Path.Combine(CertDir, id + ".cer"), cert.GetEncoded());
        }
        else
        {
            _sessionCerts[id] = cert;
        }
        return new AddedCert { CertId = id, IsUnique = unique };
    }

    /// <summary>Imports every certificate of a PKCS#7 bundle; returns how many were new.</summary>
    public static int ImportCertBundle(byte[] data, bool onStorage = false, bool permanent = true)
    {
        IList<X509Certificate> certs;
        try
        {
            certs = new X509CertificateParser().ReadCertificates(data);
        }
        catch (Exception e)
        {
            throw new UapkiException("The data is not a certificate bundle: " + e.Message, e);
        }
        if (certs.Count == 0)
            throw new UapkiException("The bundle holds no certificates.");
        return certs.Count(c => ImportCert(c.GetEncoded(), onStorage, permanent)!.IsUnique);
    }

    public static List<CertificateShortInfo> GetCertsShortInfoList(bool onStorage = false) =>
        [.. Certs(onStorage).Select(c => CertParser.ShortInfo(c.Cert, c.Id)).OrderBy(c => c.Subject.CN)];

    public static CertificateInfo GetCertInfo(string certId) => CertParser.Info(FindCert(certId), certId);

    public static byte[]? GetCert(string certId)
    {
        try { return FindCert(certId).GetEncoded(); }
        catch (UapkiException) { return null; }
    }

    /// <summary>The certificates whose subject key identifier is one of these key ids.</summary>
    public static List<string> GetCerts(bool onStorage, List<string> keyIds) =>
        [.. Certs(onStorage).Where(c => CertParser.SubjectKeyId(c.Cert) is { } ski && keyIds.Contains(ski, StringComparer.OrdinalIgnoreCase)).Select(c => c.Id)];

    public static void RemoveCert(string certId, bool onStorage, bool permanent)
    {
        if (onStorage)
        {
            RemoveStorageCert(certId);
            return;
        }
        string file = Path.Combine(CertDir, certId + ".cer");
        if (!_sessionCerts.Remove(certId) && !File.Exists(file))
            throw new UapkiException($"Certificate {certId} was not found.");
        File.Delete(file);
    }

    // CRLs

    private static X509Crl ParseCrl(byte[] data)
    {
        try
        {
            return new X509CrlParser().ReadCrl(data) ?? throw new UapkiException("The data is not a CRL.");
        }
        catch (Exception e) when (e is not UapkiException)
        {
            throw new UapkiException("The data is not a CRL: " + e.Message, e);
        }
    }

    private static List<(string Id, X509Crl Crl)> Crls() =>
        [.. ReadDir(CrlDir, ".crl", d => new X509CrlParser().ReadCrl(d)).Concat(_sessionCrls.Select(p => (p.Key, p.Value)))];

    public static void ImportCrl(byte[] data, bool permanent)
    {
        var crl = ParseCrl(data);
        string id = IdOf(crl.GetEncoded());
        if (permanent)
        {
            Directory.CreateDirectory(CrlDir);
            File.WriteAllBytes(Path.Combine(CrlDir, id + ".crl"), crl.GetEncoded());
        }
        else
        {
            _sessionCrls[id] = crl;
        }
    }

    public static List<CrlInfo> GetAllCrls(bool permanent) =>
        [.. Crls().Select(c => CertParser.CrlInfo(c.Crl, c.Id)).OrderBy(c => c.Issuer.CN).ThenByDescending(c => c.ThisUpdate)];

    public static CrlInfo GetCrlInfo(string crlId, bool permanent) =>
        CertParser.CrlInfo(Crls().FirstOrDefault(c => c.Id == crlId).Crl ?? throw new UapkiException($"CRL {crlId} was not found."), crlId);

    public static void RemoveCrl(string crlId, bool permanent)
    {
        string file = Path.Combine(CrlDir, crlId + ".crl");
        if (!_sessionCrls.Remove(crlId) && !File.Exists(file))
            throw new UapkiException($"CRL {crlId} was not found.");
        File.Delete(file);
    }

    // Checks

    internal static bool IsSignedBy(X509Certificate cert, AsymmetricKeyParameter key)
    {
        try
        {
            cert.Verify(new Dstu4145.VerifierProvider(key));
            return true;
        }
        catch (Exception) { return false; }
    }

    /// <summary>The cached certificate whose key signed this one.</summary>
    internal static X509Certificate? FindIssuer(X509Certificate cert) =>
        Certs(false).Select(c => c.Cert).FirstOrDefault(c => c.SubjectDN.Equivalent(cert.IssuerDN)
            && IsSignedBy(cert, Dstu4145.PublicKey(c.SubjectPublicKeyInfo)));

    private static byte[] Download(string url) => _http.GetByteArrayAsync(url).GetAwaiter().GetResult();

    /// <summary>The newest full CRL of the issuer and, when delta CRLs are used, its deltas.</summary>
    private static List<X509Crl> IssuerCrls(X509Certificate cert)
    {
        var crls = Crls().Select(c => c.Crl).Where(c => c.IssuerDN.Equivalent(cert.IssuerDN)).ToList();
        var full = crls.Where(c => c.GetExtensionValue(X509Extensions.DeltaCrlIndicator) == null).MaxBy(c => c.ThisUpdate);
        if ((full == null || full.NextUpdate < DateTime.UtcNow) && !_config.Offline)
        {
            foreach (string url in CertParser.Uris(CertParser.Extension(cert, X509Extensions.CrlDistributionPoints)))
            {
                try
                {
                    byte[] data = Download(url);
                    ImportCrl(data, true);
                    full = ParseCrl(data);
                    break;
                }
                catch (Exception) { }
            }
        }
        if (full == null)
            throw new UapkiException($"No CRL of \"{CertParser.Name(cert.IssuerDN).CN}\" was found.");
        var result = new List<X509Crl> { full };
        if (_config.CrlCache?.UseDeltaCrl == true)
            result.AddRange(crls.Where(c => c.GetExtensionValue(X509Extensions.DeltaCrlIndicator) != null && c.ThisUpdate >= full.ThisUpdate));
        return result;
    }

    private static CertStatus CheckByCrl(X509Certificate cert, X509Certificate issuer)
    {
        var status = new CertStatus { Status = CertStatusCode.Good };
        var key = Dstu4145.PublicKey(issuer.SubjectPublicKeyInfo);
        foreach (var crl in IssuerCrls(cert))
        {
            try { crl.Verify(new Dstu4145.VerifierProvider(key)); }
            catch (Exception) { status.SignatureValid = false; }
            if (crl.GetRevokedCertificate(cert.SerialNumber) is { } entry)
            {
                status.Status = CertStatusCode.Revoked;
                status.RevocationTime = entry.RevocationDate.ToUniversalTime();
                status.RevocationReason = CertParser.CrlReason(entry) ?? CertParser.ReasonName(0);
            }
        }
        return status;
    }

    /// <summary>Checks a certificate by CRL or by OCSP: good, revoked or expired.</summary>
    public static CertStatus VerifyCert(string certId, bool byOcsp)
    {
        var cert = FindCert(certId);
        if (cert.NotAfter.ToUniversalTime() < DateTime.UtcNow)
            return new CertStatus { Status = CertStatusCode.Expired };
        var issuer = FindIssuer(cert) ?? throw new UapkiException($"The certificate of the issuer \"{CertParser.Name(cert.IssuerDN).CN}\" was not found.");
        return byOcsp ? CheckByOcsp(cert, issuer) : CheckByCrl(cert, issuer);
    }
}
