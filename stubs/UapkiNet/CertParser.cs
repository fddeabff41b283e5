/*
 * Turns BouncyCastle certificates and CRLs into the program's info records: names, key ids, CRL
 * and OCSP URIs, key algorithm, usage flags, qualified statements and Ukrainian registry numbers.
 * Info first runs the Fill that ShortInfo uses and then adds the remaining fields. CrlInfo lists
 * the revoked entries with upper-case hex serials and named reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using static UapkiNet.Uapki;

namespace UapkiNet;

/// <summary>Reads what the program shows of a certificate out of its X.509 fields and extensions.</summary>
internal static class CertParser
{
    private static readonly DerObjectIdentifier OrganizationIdentifier = new("2.5.4.97");
    internal const string EkuOcsp = "1.3.6.1.5.5.7.3.9", EkuTsp = "1.3.6.1.5.5.7.3.8", EkuCmp = "1.3.6.1.5.5.7.3.28";
    // Ukrainian identifiers in the subject directory attributes.
    internal const string OidDrfo = "1.2.804.2.1.1.1.11.1.4.1.1", OidEdrpou = "1.2.804.2.1.1.1.11.1.4.2.1",
        OidNbu = "1.2.804.2.1.1.1.11.1.4.3.1", OidSpmf = "1.2.804.2.1.1.1.11.1.4.4.1", OidEddr = "1.2.804.2.1.1.1.11.1.4.7.1";
    private const string QcCompliance = "0.4.0.1862.1.1", QcSscd = "0.4.0.1862.1.4", UaQualified = "1.2.804.2.1.1.1.2.1";
    private static readonly string[] KeyUsageBits =
        ["DigitalSignature", "NonRepudiation", "KeyEncipherment", "DataEncipherment", "KeyAgreement", "KeyCertSign", "CrlSign", "EncipherOnly", "DecipherOnly"];
    private static readonly int[] DstuFieldSizes = [163, 167, 173, 179, 191, 233, 257, 307, 367, 431];

    internal static NameInfo Name(X509Name name)
    {
        string? Get(DerObjectIdentifier oid) => name.GetValueList(oid).FirstOrDefault();
        return new NameInfo
        {
            CN = Get(X509Name.CN),
            O = Get(X509Name.O),
            OI = Get(OrganizationIdentifier),
            SERIALNUMBER = Get(X509Name.SerialNumber),
            TITLE = Get(X509Name.T),
            AsString = name.ToString(),
        };
    }

    internal static string Hex(byte[]? bytes) => bytes == null ? "" : Convert.ToHexString(bytes);

    internal static Asn1Encodable? Extension(X509Certificate cert, DerObjectIdentifier oid) =>
        cert.GetExtensionValue(oid) is { } value ? X509ExtensionUtilities.FromExtensionValue(value) : null;

    internal static string? SubjectKeyId(X509Certificate cert) =>
        Extension(cert, X509Extensions.SubjectKeyIdentifier) is { } e ? Hex(SubjectKeyIdentifier.GetInstance(e).GetKeyIdentifier()) : null;

    internal static string? AuthorityKeyId(X509Certificate cert) =>
        Extension(cert, X509Extensions.AuthorityKeyIdentifier) is { } e ? Hex(AuthorityKeyIdentifier.GetInstance(e).GetKeyIdentifier()) : null;

    internal static List<string> Uris(Asn1Encodable? crlDistPoints) =>
        crlDistPoints == null ? [] : CrlDistPoint.GetInstance(crlDistPoints).GetDistributionPoints()
            .Where(dp => dp.DistributionPointName?.Type == DistributionPointName.FullName)
            .SelectMany(dp => GeneralNames.GetInstance(dp.DistributionPointName.Name).GetNames())
            .Where(n => n.TagNo == GeneralName.UniformResourceIdentifier)
            .Select(n => n.Name.ToString()!).ToList();

    internal static List<string> OcspUris(X509Certificate cert) =>
        Extension(cert, X509Extensions.AuthorityInfoAccess) is { } e
            ? AuthorityInformationAccess.GetInstance(e).GetAccessDescriptions()
                .Where(a => a.AccessMethod.Equals(AccessDescription.IdADOcsp) && a.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                .Select(a => a.AccessLocation.Name.ToString()!).ToList()
            : [];

    internal static List<string> ExtendedKeyUsage(X509Certificate cert) =>
        cert.GetExtendedKeyUsage()?.Select(o => o.Id).ToList() ?? [];

    internal static (string Type, int Length, string? Parameters) PublicKeyInfo(X509Certificate cert)
    {
        var spki = cert.SubjectPublicKeyInfo;
        var key = Dstu4145.PublicKey(spki);
        if (spki.Algorithm.Algorithm.Equals(Dstu4145.AlgorithmOid))
        {
            string curve = ((ECNamedDomainParameters)((ECPublicKeyParameters)key).Parameters).Name.Id;
            int m = DstuFieldSizes[int.Parse(curve[(curve.LastIndexOf('.') + 1)..])];
            return ("DSTU 4145", m, $"M{m} (PB)");
        }
        if (key is ECPublicKeyParameters ec)
        {
            string? name = ec.Parameters is ECNamedDomainParameters named ? Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetName(named.Name) ?? named.Name.Id : null;
            return ("ECDSA", ec.Parameters.Curve.FieldSize, name);
        }
        return ("RSA", ((RsaKeyParameters)key).Modulus.BitLength, null);
    }

    internal static string SignAlgoName(string oid, string bcName) =>
        oid == Dstu4145.AlgorithmOid.Id ? "DSTU 4145 with GOST 34.311" : bcName;

    internal static CertificateShortInfo ShortInfo(X509Certificate cert, string certId) => Fill(new CertificateShortInfo(), cert, certId);

    private static T Fill<T>(T info, X509Certificate cert, string certId) where T : CertificateShortInfo
    {
        var eku = ExtendedKeyUsage(cert);
        bool[]? usage = cert.GetKeyUsage();
        var bits = usage == null ? [] : KeyUsageBits.Where((_, i) => i < usage.Length && usage[i]).ToList();
        var (type, length, parameters) = PublicKeyInfo(cert);
        info.CertId = certId;
        info.Subject = Name(cert.SubjectDN);
        info.Issuer = Name(cert.IssuerDN);
        info.SerialNumber = cert.SerialNumber.ToString(16).ToUpperInvariant();
        info.SubjectKeyIdentifier = SubjectKeyId(cert);
        info.IsCa = Extension(cert, X509Extensions.BasicConstraints) is { } bc ? BasicConstraints.GetInstance(bc).IsCA() : null;
        info.IsOcsp = eku.Contains(EkuOcsp);
        info.IsTsp = eku.Contains(EkuTsp);
        info.IsCmp = eku.Contains(EkuCmp);
        info.KeyUsage = new KeyUsageInfo { Bits = bits, KeyAgreement = bits.Contains("KeyAgreement") };
        info.Validity = new ValidityInfo { NotBefore = cert.NotBefore.ToUniversalTime(), NotAfter = cert.NotAfter.ToUniversalTime() };
        info.Algorithm = type + " " + (parameters ?? length.ToString());
        return info;
    }

    internal static CertificateInfo Info(X509Certificate cert, string certId)
    {
        var info = Fill(new CertificateInfo(), cert, certId);
        var (type, length, parameters) = PublicKeyInfo(cert);
        info.Version = cert.Version;
        info.SignAlgo = SignAlgoName(cert.SigAlgOid, cert.SigAlgName);
        info.PublicKeyType = type;
        info.PublicKeyLength = length;
        info.PublicKeyParameters = parameters;
        info.PublicKey = Hex(cert.SubjectPublicKeyInfo.PublicKey.GetBytes());
        info.IssuerKeyId = AuthorityKeyId(cert);
        info.ExtendedKeyUsage = ExtendedKeyUsage(cert);
        info.PathLenConstraint = Extension(cert, X509Extensions.BasicConstraints) is { } bc ? BasicConstraints.GetInstance(bc).PathLenConstraint?.IntValue : null;
        info.CertificatePolicies = Extension(cert, X509Extensions.CertificatePolicies) is { } cp
            ? CertificatePolicies.GetInstance(cp).GetPolicyInformation().Select(p => p.PolicyIdentifier.Id).ToList() : [];
        info.CRLDistributionPoints = Uris(Extension(cert, X509Extensions.CrlDistributionPoints));
        info.FreshestCRL = Uris(Extension(cert, X509Extensions.FreshestCrl));
        info.OcspAccessInfo = OcspUris(cert);
        info.SubjectAltName = Extension(cert, X509Extensions.SubjectAlternativeName) is { } san
            ? string.Join("; ", GeneralNames.GetInstance(san).GetNames().Select(n => n.Name.ToString())) : null;
        var qcs = Extension(cert, X509Extensions.QCStatements) is Asn1Sequence seq
            ? seq.Cast<Asn1Encodable>().Select(s => QCStatement.GetInstance(s).StatementId.Id).ToList() : [];
        info.QualifiedStatementInfo = qcs.Select(id => id switch
        {
            QcCompliance => "QcCompliance " + id,
            QcSscd => "QcSSCD " + id,
            UaQualified => "Qualified (UA) " + id,
            _ => id,
        }).ToList();
        info.IsQualified = qcs.Contains(QcCompliance) || qcs.Contains(UaQualified);
        info.IsQscd = qcs.Contains(QcSscd);

        var attributes = Extension(cert, X509Extensions.SubjectDirectoryAttributes) is { } sda
            ? SubjectDirectoryAttributes.GetInstance(sda).Attributes
                .ToDictionary(a => a.AttrType.Id, a => a.AttrValues[0].ToString()) : [];
        string? Attribute(string oid) => attributes.GetValueOrDefault(oid);
        // Where the directory attributes lack them, the subject's semantics identifiers carry them.
        info.DRFO = Attribute(OidDrfo) ?? (info.Subject.SERIALNUMBER?.StartsWith("TINUA-") == true ? info.Subject.SERIALNUMBER[6..] : null);
        info.EDRPOU = Attribute(OidEdrpou) ?? (info.Subject.OI?.StartsWith("NTRUA-") == true ? info.Subject.OI[6..] : null);
        info.EDDR = Attribute(OidEddr);
        info.NBU = Attribute(OidNbu);
        info.SPMF = Attribute(OidSpmf);
        return info;
    }

    private static readonly string[] Reasons =
        ["unspecified", "keyCompromise", "cACompromise", "affiliationChanged", "superseded", "cessationOfOperation",
         "certificateHold", "", "removeFromCRL", "privilegeWithdrawn", "aACompromise"];

    internal static string ReasonName(int reason) => reason >= 0 && reason < Reasons.Length ? Reasons[reason] : reason.ToString();

    internal static string? CrlReason(X509CrlEntry entry) =>
        entry.GetExtensionValue(X509Extensions.ReasonCode) is { } v
            ? ReasonName(DerEnumerated.GetInstance(X509ExtensionUtilities.FromExtensionValue(v)).IntValueExact) : null;

    internal static Asn1Encodable? Extension(X509Crl crl, DerObjectIdentifier oid) =>
        crl.GetExtensionValue(oid) is { } value ? X509ExtensionUtilities.FromExtensionValue(value) : null;

    internal static CrlInfo CrlInfo(X509Crl crl, string crlId)
    {
        var revoked = crl.GetRevokedCertificates()?.Select(e => new RevokedCertInfo
        {
            UserCertificateRaw = e.SerialNumber.ToString(16).ToUpperInvariant(),
            RevocationDate = e.RevocationDate.ToUniversalTime(),
            CrlReasonRaw = CrlReason(e) ?? "",
        }).ToList() ?? [];
        return new CrlInfo
        {
            CrlId = crlId,
            Issuer = Name(crl.IssuerDN),
            AuthorityKeyId = Extension(crl, X509Extensions.AuthorityKeyIdentifier) is { } aki ? Hex(AuthorityKeyIdentifier.GetInstance(aki).GetKeyIdentifier()) : "",
            ThisUpdate = crl.ThisUpdate.ToUniversalTime(),
            NextUpdate = crl.NextUpdate?.ToUniversalTime() ?? DateTime.MaxValue,
            CrlNumberRaw = Extension(crl, X509Extensions.CrlNumber) is { } n ? DerInteger.GetInstance(n).Value.ToString(16).ToUpperInvariant() : "",
            DeltaCrlIndicatorRaw = Extension(crl, X509Extensions.DeltaCrlIndicator) is { } d ? DerInteger.GetInstance(d).Value.ToString(16).ToUpperInvariant() : null,
            FreshestCRL = Uris(Extension(crl, X509Extensions.FreshestCrl)),
            RevokedCerts = revoked,
            CountRevokedCerts = revoked.Count,
        };
    }
}
