/*
 * Builds CMS SignedData by hand. SignerInfo digests the content, signs the DER encoding of the
 * signed-attribute set with the key's factory, and wraps the signature. Assemble then puts the
 * signer infos, the certificates and the content, when attached, into a ContentInfo. Keys on
 * curves whose OID starts with 1.2.804. are treated as DSTU keys and use GOST 34.311; other keys
 * use SHA-256.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace UapkiNet;

/// <summary>
/// CMS SignedData (RFC 5652) with DSTU 4145 over GOST 34.311, ECDSA or RSA with SHA-256, built from
/// BouncyCastle's ASN.1 types, since its CMS generator knows no DSTU 4145.
/// </summary>
public static class Cms
{
    public static readonly DerObjectIdentifier Gost34311 = new("1.2.804.2.1.1.1.1.2.1");
    public static readonly DerObjectIdentifier SigningCertificateV2 = PkcsObjectIdentifiers.IdAASigningCertificateV2;

    public static bool IsDstu(AsymmetricKeyParameter key) =>
        key is ECKeyParameters { Parameters: ECNamedDomainParameters n } && n.Name.Id.StartsWith("1.2.804.");

    public static DerObjectIdentifier DigestOid(AsymmetricKeyParameter key) => IsDstu(key) ? Gost34311 : NistObjectIdentifiers.IdSha256;

    public static byte[] Digest(DerObjectIdentifier digestOid, byte[] data) =>
        digestOid.Equals(Gost34311) ? Dstu4145.Hash(data) : DigestUtilities.CalculateDigest(digestOid, data);

    /// <summary>The signature factory for a key: DSTU 4145 over GOST 34.311, or the named algorithm with SHA-256.</summary>
    public static ISignatureFactory Signer(AsymmetricKeyParameter key, string? algorithm = null) => IsDstu(key)
        ? new Dstu4145.SignatureFactory((ECPrivateKeyParameters)key)
        : new Asn1SignatureFactory(algorithm ?? (key is ECKeyParameters ? "SHA256WITHECDSA" : "SHA256WITHRSA"), key);

    public static byte[] RawSign(ISignatureFactory signer, byte[] data)
    {
        var calculator = signer.CreateCalculator();
        calculator.Stream.Write(data);
        calculator.Stream.Dispose();
        return calculator.GetResult().Collect();
    }

    public static bool RawVerify(AsymmetricKeyParameter key, AlgorithmIdentifier algorithm, byte[] data, byte[] signature)
    {
        try
        {
            var calculator = new Dstu4145.VerifierProvider(key).CreateVerifierFactory(algorithm).CreateCalculator();
            calculator.Stream.Write(data);
            calculator.Stream.Dispose();
            return calculator.GetResult().IsVerified(signature);
        }
        catch (Exception) { return false; }
    }

    public static CmsAttribute Attribute(DerObjectIdentifier type, Asn1Encodable value) => new(type, new DerSet(value));

    /// <summary>The signing-certificate-v2 attribute: the hash of the signer's certificate and its issuer and serial.</summary>
    public static CmsAttribute SigningCertificate(X509Certificate cert, DerObjectIdentifier digestOid) =>
        Attribute(SigningCertificateV2, new SigningCertificateV2(new EssCertIDv2(new AlgorithmIdentifier(digestOid),
            Digest(digestOid, cert.GetEncoded()),
            new IssuerSerial(new GeneralNames(new GeneralName(cert.IssuerDN)), new DerInteger(cert.SerialNumber)))));

    /// <summary>
    /// Signs content as SignedData: content type, message digest, signing time and signing certificate
    /// as signed attributes, plus any given ones; the content inside when attached.
    /// </summary>
    public static ContentInfo Sign(byte[] content, DerObjectIdentifier contentType, bool attached, ISignatureFactory signer,
        DerObjectIdentifier digestOid, X509Certificate cert, IEnumerable<X509Certificate> certs, bool signingCertificate = true)
        => Assemble(content, contentType, attached, digestOid, certs, [SignerInfo(content, contentType, signer, digestOid, cert, signingCertificate, null)]);

    /// <summary>
    /// One signer's SignerInfo: content type, message digest and signing time as signed attributes,
    /// and the signing certificate when asked; the unsigned attributes the signature value calls for.
    /// </summary>
    public static SignerInfo SignerInfo(byte[] content, DerObjectIdentifier contentType, ISignatureFactory signer, DerObjectIdentifier digestOid,
        X509Certificate cert, bool signingCertificate, Func<byte[], Asn1EncodableVector>? unsigned)
    {
        var signed = new List<CmsAttribute>
        {
            Attribute(CmsAttributes.ContentType, contentType),
            Attribute(CmsAttributes.MessageDigest, new DerOctetString(Digest(digestOid, content))),
            Attribute(CmsAttributes.SigningTime, new Org.BouncyCastle.Asn1.Cms.Time(DateTime.UtcNow)),
        };
        if (signingCertificate)
            signed.Add(SigningCertificate(cert, digestOid));
        var signedSet = new DerSet(signed.Select(a => (Asn1Encodable)a).ToArray());
        byte[] signature = RawSign(signer, signedSet.GetEncoded(Asn1Encodable.Der));
        var unsignedAttrs = unsigned?.Invoke(signature);
        return new SignerInfo(new SignerIdentifier(new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber)),
            new AlgorithmIdentifier(digestOid), signedSet, (AlgorithmIdentifier)signer.AlgorithmDetails,
            new DerOctetString(signature), unsignedAttrs is { Count: > 0 } ? new DerSet(unsignedAttrs) : null);
    }

    public static ContentInfo Assemble(byte[]? content, DerObjectIdentifier contentType, bool attached, DerObjectIdentifier digestOid,
        IEnumerable<X509Certificate> certs, SignerInfo[] signers)
    {
        var certSet = certs.Select(c => (Asn1Encodable)c.CertificateStructure).ToArray();
        var signedData = new SignedData(new DerSet(new AlgorithmIdentifier(digestOid)),
            new ContentInfo(contentType, attached && content != null ? new DerOctetString(content) : null),
            certSet.Length > 0 ? new DerSet(certSet) : null, null, new DerSet(signers.Select(s => (Asn1Encodable)s).ToArray()));
        return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData);
    }
}
