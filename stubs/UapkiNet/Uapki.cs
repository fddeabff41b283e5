// Stand-in for the UapkiNet wrapper of the UAPKI native crypto library, which no package registry
// serves. It keeps the members the program calls, written from its callers, and does the work with
// BouncyCastle.Cryptography and .NET's own crypto.
using System;
using System.Collections.Generic;

namespace UapkiNet;

public static partial class Uapki
{
    private static Config _config = new();

    /// <summary>Takes the configuration the program loaded, forgetting what was kept for the session only.</summary>
    public static void Init(Config config)
    {
        _config = config;
        _sessionCerts.Clear();
        _sessionCrls.Clear();
        LoadTrustedCerts();
    }

    public static class UapkiInfo
    {
        public static string Version => typeof(Uapki).Assembly.GetName().Version?.ToString(3) ?? "";
    }

    public class Config
    {
        public CertCacheConfig? CertCache { get; set; }
        public CrlCacheConfig? CrlCache { get; set; }
        public bool Offline { get; set; }
        public bool ValidationByCrl { get; set; }
        public ProxyConfig? Proxy { get; set; }
        /// <summary>The folder of the software token's key files.</summary>
        public string? TokenDir { get; set; }

        public class CertCacheConfig
        {
            public string Path { get; set; } = "";
            public List<string> TrustedCerts { get; set; } = [];
        }

        public class CrlCacheConfig
        {
            public string Path { get; set; } = "";
            public bool UseDeltaCrl { get; set; }
        }

        public class ProxyConfig
        {
            public string Url { get; set; } = "";
            public string Credentials { get; set; } = "";
        }
    }

    public enum KeyAlgo { Dstu4145, Ecdsa, Rsa }

    public enum KeyParameter
    {
        DstuM233PB, DstuM257PB, DstuM307PB, DstuM367PB, DstuM431PB,
        P256, P384, P521,
        Rsa1024, Rsa1536, Rsa2048, Rsa3072, Rsa4096,
    }

    /// <summary>The parameter of a key in a storage; DSTU 4145 curves are ordered by size.</summary>
    public enum KeyParam
    {
        DSTU4145_M233, DSTU4145_M257, DSTU4145_M307, DSTU4145_M367, DSTU4145_M431, DSTU4145_M509, DSTU4145_M571,
        ECDSA_P256, ECDSA_P384, ECDSA_P521,
        RSA_1024, RSA_1536, RSA_2048, RSA_3072, RSA_4096,
    }

    public enum SignAlgo
    {
        Dstu4145, DSTU4145WithGOST34311,
        ECDSAWithSHA256, ECDSAWithSHA384, ECDSAWithSHA512,
        RSAWithSHA256, RSAWithSHA384, RSAWithSHA512,
    }

    public enum SignatureFormat { CAdES_BES, CAdES_C, CAdES_A, CMS }

    public class NameInfo
    {
        public string? CN { get; set; }
        public string? O { get; set; }
        public string? OI { get; set; }
        public string? SERIALNUMBER { get; set; }
        public string? TITLE { get; set; }
        public string AsString { get; set; } = "";
    }

    public class KeyUsageInfo
    {
        public bool KeyAgreement { get; set; }
        public List<string> Bits { get; set; } = [];
        public string Text => string.Join(", ", Bits);
    }

    public class ValidityInfo
    {
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
    }

    public class CertificateShortInfo
    {
        public string CertId { get; set; } = "";
        public NameInfo Subject { get; set; } = new();
        public NameInfo Issuer { get; set; } = new();
        public string SerialNumber { get; set; } = "";
        public string? SubjectKeyIdentifier { get; set; }
        public bool? IsCa { get; set; }
        public bool? IsOcsp { get; set; }
        public bool? IsTsp { get; set; }
        public bool? IsCmp { get; set; }
        public KeyUsageInfo KeyUsage { get; set; } = new();
        public ValidityInfo Validity { get; set; } = new();
        public string Algorithm { get; set; } = "";
    }

    /// <summary>The whole certificate, as the details window lists it.</summary>
    public class CertificateInfo : CertificateShortInfo
    {
        public int Version { get; set; }
        public string SignAlgo { get; set; } = "";
        public string PublicKeyType { get; set; } = "";
        public int PublicKeyLength { get; set; }
        public string? PublicKeyParameters { get; set; }
        public string PublicKey { get; set; } = "";
        public string? IssuerKeyId { get; set; }
        public List<string> ExtendedKeyUsage { get; set; } = [];
        public int? PathLenConstraint { get; set; }
        public List<string> CertificatePolicies { get; set; } = [];
        public List<string> CRLDistributionPoints { get; set; } = [];
        public List<string> FreshestCRL { get; set; } = [];
        public List<string> OcspAccessInfo { get; set; } = [];
        public string? SubjectAltName { get; set; }
        public List<string> QualifiedStatementInfo { get; set; } = [];
        public string? DRFO { get; set; }
        public string? EDRPOU { get; set; }
        public string? EDDR { get; set; }
        public string? NBU { get; set; }
        public string? SPMF { get; set; }
        public bool IsQualified { get; set; }
        public bool IsQscd { get; set; }
    }

    public class AddedCert
    {
        public string CertId { get; set; } = "";
        public bool IsUnique { get; set; }
    }

    public enum CertStatusCode { Good, Revoked, Expired }

    /// <summary>The answer of a certificate check by CRL or by OCSP.</summary>
    public class CertStatus
    {
        public CertStatusCode Status { get; set; }
        public bool SignatureValid { get; set; } = true;
        public DateTime? RevocationTime { get; set; }
        public string? RevocationReason { get; set; }
    }

    public class RevokedCertInfo
    {
        public string UserCertificateRaw { get; set; } = "";
        public DateTime RevocationDate { get; set; }
        public string CrlReasonRaw { get; set; } = "";
    }

    public class CrlInfo
    {
        public string CrlId { get; set; } = "";
        public NameInfo Issuer { get; set; } = new();
        public string AuthorityKeyId { get; set; } = "";
        public DateTime ThisUpdate { get; set; }
        public DateTime NextUpdate { get; set; }
        public string CrlNumberRaw { get; set; } = "";
        public string? DeltaCrlIndicatorRaw { get; set; }
        public List<string>? FreshestCRL { get; set; }
        public List<RevokedCertInfo>? RevokedCerts { get; set; }
        public int CountRevokedCerts { get; set; }
    }

    /// <summary>A key storage the storage dialog lists: a token.</summary>
    public class StorageEntry
    {
        public string Model { get; set; } = "";
        public string Number { get; set; } = "";
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
    }

    public class Key
    {
        public string Id { get; set; } = "";
        public string? KeyId2 { get; set; }
        public string Label { get; set; } = "";
        public string Owner => Certs?.Count > 0 ? Certs[0].Subject.CN ?? "" : "";
        public string ValidUntil => Certs?.Count > 0 ? Certs[0].Validity.NotAfter.ToString("dd.MM.yyyy") : "";
        public string Purpose => KeyAgreement ? "Key agreement" : "Signing";
        public bool KeyAgreement { get; set; }
        public KeyAlgo KeyAlgo { get; set; }
        public KeyParam KeyParam { get; set; }
        public string KeyAlgoDisplay => KeyAlgo.DisplayName();
        public string KeyParamDisplay => KeyParam.DisplayName();
        public string Algorithm => KeyAlgoDisplay + ", " + KeyParamDisplay;
        public List<CertificateShortInfo>? Certs { get; set; }
    }

    public class SelectedKeyInfo
    {
        public Key? Key { get; set; }
        public CertificateShortInfo? Cert { get; set; }
    }

    public class MechanismInfo
    {
        public KeyAlgo Algo { get; set; }
        public List<SignAlgo> SignAlgos { get; set; } = [];
    }

    public class StorageData
    {
        public List<Key>? Keys { get; set; }
        public uint PasswordMinLen { get; set; }
        public uint PasswordMaxLen { get; set; }
    }

    public class StorageInfoData
    {
        public List<MechanismInfo> Mechanisms { get; set; } = [];
    }

    public class OpenedStorage
    {
        public StorageData Storage { get; set; } = new();
        public StorageInfoData StorageInfo { get; set; } = new();
    }

    public class TimeStampInfo
    {
        public string StatusSignature { get; set; } = "";
        public string StatusDigest { get; set; } = "";
        public DateTime GenTime { get; set; }
    }

    public class ChainCert
    {
        public string CertId { get; set; } = "";
        public bool SelfSigned { get; set; }
        public bool Trusted { get; set; }
    }

    public class ExpectedCert
    {
        public string? Entity { get; set; }
        public string? KeyId { get; set; }
        public string? SerialNumber { get; set; }
        public NameInfo? Issuer { get; set; }
    }

    public class ExpectedCrl
    {
        public NameInfo? Issuer { get; set; }
        public string? Url { get; set; }
    }

    public class SignatureData
    {
        public string Status { get; set; } = "";
        public string StatusSignature { get; set; } = "";
        public string StatusMessageDigest { get; set; } = "";
        public string? SignerCertId { get; set; }
        public string SignatureFormat { get; set; } = "";
        public DateTime? SigningTime { get; set; }
        public TimeStampInfo? SignatureTS { get; set; }
        public List<ChainCert>? CertificateChain { get; set; }
        public List<ExpectedCert>? ExpectedCerts { get; set; }
        public List<ExpectedCrl>? ExpectedCrls { get; set; }
    }

    public class ValidationResult
    {
        public List<SignatureData> SignatureInfos { get; set; } = [];
    }
}
