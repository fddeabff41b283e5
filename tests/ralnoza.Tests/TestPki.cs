/*
 * Builds a throwaway certificate authority in memory: the constructor creates a key pair and a
 * self-issued root, Issue signs further certificates with that root key, and Revoke collects
 * serials that Crl later writes into a signed revocation list. The key family, DSTU 4145 or ECDSA
 * P256, is fixed per instance and decides both the signature factory and how public keys are
 * encoded. Serials come from a per-instance counter, so the certificates of one TestPki differ in
 * serial.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using UapkiNet;

namespace ralnoza.Tests;

/// <summary>A small CA for the tests: a DSTU 4145 or ECDSA root, the certificates it issues and its CRL.</summary>
public sealed class TestPki
{
    private static readonly SecureRandom Random = new();
    /// <summary>
    /// Post-incremented in Issue, so the root gets 0x1000 (4096) and the next certificate 4097.
    /// </summary>
    private long _serial = 0x1000;
    /// <summary>
    /// Entries only accumulate; revoking the same certificate twice gives two CRL entries.
    /// </summary>
    private readonly List<(BigInteger Serial, int Reason)> _revoked = [];

    public AsymmetricCipherKeyPair Keys { get; }
    public X509Certificate Root { get; }
    public string CrlUrl { get; }

    public TestPki(string name, bool dstu = true, string crlUrl = "http://127.0.0.1:9/test.crl")
    {
        Keys = NewKeys(dstu);
        // Must be set before Issue runs, because every end-entity certificate embeds this URL.
        CrlUrl = crlUrl;
        var dn = new X509Name($"CN={name},O=Test CA");
        // Passing dn as issuerDn makes the root self-issued and keeps Issue from reading
        // Root.SubjectDN while Root is still null; signing with Keys.Private makes it self-signed.
        Root = Issue(dn, Keys.Public, isCa: true, keyUsage: KeyUsage.KeyCertSign | KeyUsage.CrlSign, issuerDn: dn);
    }

    public static AsymmetricCipherKeyPair NewKeys(bool dstu)
    {
        if (dstu)
            return Dstu4145.GenerateKeyPair(new DerObjectIdentifier("1.2.804.2.1.1.1.1.3.1.1.2.6"));
        var generator = new ECKeyPairGenerator("EC");
        generator.Init(new ECKeyGenerationParameters(new ECNamedDomainParameters(P256, Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByOid(P256)), Random));
        return generator.GenerateKeyPair();
    }

    private static readonly DerObjectIdentifier P256 = new("1.2.840.10045.3.1.7");

    /// <summary>
    /// A private key on a curve whose OID starts with "1.2.804" gets the DSTU signer; any other
    /// key, P256 included, signs with SHA-256 ECDSA.
    /// </summary>
    private ISignatureFactory Signer => Keys.Private is ECPrivateKeyParameters { Parameters: ECNamedDomainParameters n } key && n.Name.Id.StartsWith("1.2.804")
        ? new Dstu4145.SignatureFactory(key)
        : new Asn1SignatureFactory("SHA256WITHECDSA", Keys.Private);

    /// <summary>
    /// Uses the same prefix test as Signer, so DSTU keys are encoded by Dstu4145.ToSpki instead of
    /// the generic factory.
    /// </summary>
    private static SubjectPublicKeyInfo Spki(AsymmetricKeyParameter key) =>
        key is ECPublicKeyParameters { Parameters: ECNamedDomainParameters n } ec && n.Name.Id.StartsWith("1.2.804")
            ? Dstu4145.ToSpki(ec)
            : SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(key);

    public X509Certificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, bool isCa = false,
        int keyUsage = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, string? eku = null, X509Name? issuerDn = null,
        DateTime? notAfter = null, string? drfo = null, string? ocspUrl = null)
    {
        var spki = Spki(publicKey);
        var g = new X509V3CertificateGenerator();
        g.SetSerialNumber(BigInteger.ValueOf(_serial++));
        g.SetIssuerDN(issuerDn ?? Root.SubjectDN);
        g.SetSubjectDN(subject);
        // A notBefore one day back means a new certificate is already valid when checked.
        g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        g.SetNotAfter(notAfter ?? DateTime.UtcNow.AddYears(2));
        g.SetSubjectPublicKeyInfo(spki);
        // Both identifiers hash the raw public key bits with Dstu4145.Hash even for ECDSA keys;
        // the authority identifier always comes from this PKI's key, so it equals the root's own
        // subject key identifier.
        g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(Dstu4145.Hash(spki.PublicKey.GetBytes())));
        g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(Dstu4145.Hash(Spki(Keys.Public).PublicKey.GetBytes())));
        g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
        if (isCa)
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(0));
        else
        {
            // Only end-entity certificates get the CRL pointer, the policy and the QC statements.
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            g.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint([new DistributionPoint(
                new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, CrlUrl))), null, null)]));
            g.AddExtension(X509Extensions.CertificatePolicies, false, new CertificatePolicies(new PolicyInformation(new DerObjectIdentifier("1.2.804.2.1.1.1.2.2"))));
            g.AddExtension(X509Extensions.QCStatements, false, new DerSequence(
                new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.1")), new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.4"))));
        }
        if (eku != null)
            g.AddExtension(X509Extensions.ExtendedKeyUsage, false, ExtendedKeyUsage.GetInstance(new DerSequence(new DerObjectIdentifier(eku))));
        if (ocspUrl != null)
            g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, ocspUrl))));
        // drfo is stored as a printable string inside a subject directory attribute.
        if (drfo != null)
            g.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new SubjectDirectoryAttributes(new List<AttributeX509>
                { new(new DerObjectIdentifier("1.2.804.2.1.1.1.11.1.4.1.1"), new DerSet(new DerPrintableString(drfo))) }));
        return g.Generate(Signer);
    }

    /// <summary>A user's signing certificate for a new key.</summary>
    public X509Certificate User(string cn, bool dstu = true, DateTime? notAfter = null, string? ocspUrl = null) =>
        Issue(new X509Name($"CN={cn},O=Test Org,SERIALNUMBER=TINUA-1234567890,2.5.4.97=NTRUA-12345678"),
            NewKeys(dstu).Public, notAfter: notAfter, drfo: "1234567890", ocspUrl: ocspUrl);

    /// <summary>
    /// Only records the serial and reason; nothing is published until Crl is called.
    /// </summary>
    public void Revoke(X509Certificate cert, int reason = CrlReason.KeyCompromise) => _revoked.Add((cert.SerialNumber, reason));

    /// <summary>
    /// Builds a new list from every revocation so far on each call; number becomes the CRL number
    /// extension.
    /// </summary>
    public X509Crl Crl(int number = 1)
    {
        var g = new X509V2CrlGenerator();
        g.SetIssuerDN(Root.SubjectDN);
        g.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
        g.SetNextUpdate(DateTime.UtcNow.AddDays(1));
        foreach (var (serial, reason) in _revoked)
            g.AddCrlEntry(serial, DateTime.UtcNow.AddHours(-1), reason);
        g.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(number)));
        // Same key identifier as the certificates' authority identifier, so the CRL links to the
        // root.
        g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(Dstu4145.Hash(Spki(Keys.Public).PublicKey.GetBytes())));
        return g.Generate(Signer);
    }
}
