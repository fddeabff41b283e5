using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using UapkiNet;

namespace CaServer;

/// <summary>
/// The stand-in CA, kept in its data folder: a DSTU 4145 root, its OCSP and TSP certificates, the
/// certificates it issued (issued/), the revoked serials (revoked.txt) and the address it serves at.
/// </summary>
public sealed class Ca
{
    private static readonly DerObjectIdentifier Curve = new("1.2.804.2.1.1.1.1.3.1.1.2.6");
    private static readonly DerObjectIdentifier Policy = new("1.2.804.2.1.1.1.2.2");
    /// <summary>The CMP general message this stand-in answers: certificates by key ids (its own type).</summary>
    public static readonly DerObjectIdentifier CertSearch = Uapki.CertSearchOid;

    private readonly string _dir;
    public X509Certificate Root { get; }
    private readonly ECPrivateKeyParameters _key;

    private string PathOf(string name) => Path.Combine(_dir, name);
    public string BaseUrl => File.ReadAllText(PathOf("base-url.txt")).Trim();

    private Ca(string dir, X509Certificate root, ECPrivateKeyParameters key) => (_dir, Root, _key) = (dir, root, key);

    private static ECPrivateKeyParameters LoadKey(string path) =>
        new("EC", new BigInteger(File.ReadAllText(path).Trim(), 16), Dstu4145.Curve(Curve));

    private static X509Certificate LoadCert(string path) => new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path));

    /// <summary>Opens the CA of this folder, making it on first use.</summary>
    public static Ca Open(string dir, string baseUrl)
    {
        Directory.CreateDirectory(Path.Combine(dir, "issued"));
        File.WriteAllText(Path.Combine(dir, "base-url.txt"), baseUrl);
        if (File.Exists(Path.Combine(dir, "ca.cer")))
            return new Ca(dir, LoadCert(Path.Combine(dir, "ca.cer")), LoadKey(Path.Combine(dir, "ca.key")));

        var pair = Dstu4145.GenerateKeyPair(Curve);
        var name = new X509Name("CN=Stand-in DSTU CA,O=Stand-in CA,C=UA");
        var root = Build(name, name, pair.Public, (ECPrivateKeyParameters)pair.Private, BigInteger.One, g =>
        {
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(0));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
        }, DateTime.UtcNow.AddYears(10));
        File.WriteAllText(Path.Combine(dir, "ca.key"), ((ECPrivateKeyParameters)pair.Private).D.ToString(16));
        File.WriteAllBytes(Path.Combine(dir, "ca.cer"), root.GetEncoded());
        var ca = new Ca(dir, root, (ECPrivateKeyParameters)pair.Private);
        ca.MakeService("ocsp", "Stand-in OCSP", KeyPurposeID.id_kp_OCSPSigning);
        ca.MakeService("tsp", "Stand-in TSP", KeyPurposeID.id_kp_timeStamping);
        var bundle = new Org.BouncyCastle.Cms.CmsSignedDataGenerator();
        bundle.AddCertificates(CollectionUtilities.CreateStore(new[] { root, ca.Service("ocsp").Cert, ca.Service("tsp").Cert }));
        File.WriteAllBytes(Path.Combine(dir, "CACertificates.p7b"), bundle.Generate(new Org.BouncyCastle.Cms.CmsProcessableByteArray([])).GetEncoded());
        File.WriteAllText(Path.Combine(dir, "latest-version.json"), """{"version":"1.0.0","description":"","url":""}""");
        return ca;
    }

    private static X509Certificate Build(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey, ECPrivateKeyParameters signer,
        BigInteger serial, Action<X509V3CertificateGenerator> extensions, DateTime notAfter)
    {
        var spki = publicKey is ECPublicKeyParameters ec && Cms.IsDstu(ec) ? Dstu4145.ToSpki(ec) : SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(publicKey);
        var g = new X509V3CertificateGenerator();
        g.SetSerialNumber(serial);
        g.SetIssuerDN(issuer);
        g.SetSubjectDN(subject);
        g.SetNotBefore(DateTime.UtcNow.AddMinutes(-10));
        g.SetNotAfter(notAfter);
        g.SetSubjectPublicKeyInfo(spki);
        g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(Dstu4145.Hash(spki.PublicKey.GetBytes())));
        extensions(g);
        return g.Generate(new Dstu4145.SignatureFactory(signer));
    }

    private BigInteger NextSerial() => new(1, Guid.NewGuid().ToByteArray()[..8]);

    private AuthorityKeyIdentifier Aki => new(Dstu4145.Hash(Root.SubjectPublicKeyInfo.PublicKey.GetBytes()));

    private void MakeService(string name, string cn, KeyPurposeID purpose)
    {
        var pair = Dstu4145.GenerateKeyPair(Curve);
        var cert = Build(Root.SubjectDN, new X509Name($"CN={cn},O=Stand-in CA,C=UA"), pair.Public, _key, NextSerial(), g =>
        {
            g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, Aki);
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature));
            g.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(purpose));
        }, DateTime.UtcNow.AddYears(5));
        File.WriteAllText(PathOf(name + ".key"), ((ECPrivateKeyParameters)pair.Private).D.ToString(16));
        File.WriteAllBytes(PathOf(name + ".cer"), cert.GetEncoded());
    }

    private (X509Certificate Cert, ECPrivateKeyParameters Key) Service(string name) => (LoadCert(PathOf(name + ".cer")), LoadKey(PathOf(name + ".key")));

    /// <summary>Issues a certificate for a PKCS#10 request: its subject and key, and the usage it asks for.</summary>
    public X509Certificate Issue(byte[] request)
    {
        var csr = new Pkcs10CertificationRequest(request);
        var info = csr.GetCertificationRequestInfo();
        var publicKey = Dstu4145.PublicKey(info.SubjectPublicKeyInfo);
        if (!csr.Verify((Org.BouncyCastle.Crypto.IVerifierFactoryProvider)new Dstu4145.VerifierProvider(publicKey)))
            throw new InvalidDataException("The request's signature is not valid.");
        var asked = csr.GetRequestedExtensions();
        var usage = asked?.GetExtension(X509Extensions.KeyUsage)?.GetParsedValue() is { } u ? KeyUsage.GetInstance(u) : new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation);
        var cert = Build(Root.SubjectDN, info.Subject, publicKey, _key, NextSerial(), g =>
        {
            g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, Aki);
            g.AddExtension(X509Extensions.KeyUsage, true, usage);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            g.AddExtension(X509Extensions.CertificatePolicies, false, new CertificatePolicies(new PolicyInformation(Policy)));
            g.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint([new DistributionPoint(
                new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "/ca.crl"))), null, null)]));
            g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess([
                new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "/ocsp")),
                new AccessDescription(new DerObjectIdentifier("1.3.6.1.5.5.7.48.3"), new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "/tsp"))]));
            g.AddExtension(X509Extensions.QCStatements, false, new DerSequence(new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.1"))));
            if (asked?.GetExtension(X509Extensions.SubjectDirectoryAttributes) is { } sda)
                g.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, sda.GetParsedValue());
        }, DateTime.UtcNow.AddYears(2));
        File.WriteAllBytes(PathOf(Path.Combine("issued", cert.SerialNumber.ToString(16) + ".cer")), cert.GetEncoded());
        return cert;
    }

    private List<X509Certificate> Issued() =>
        [.. Directory.GetFiles(PathOf("issued"), "*.cer").Select(LoadCert)];

    private Dictionary<BigInteger, (DateTime Time, int Reason)> Revoked() =>
        File.Exists(PathOf("revoked.txt"))
            ? File.ReadAllLines(PathOf("revoked.txt")).Select(l => l.Split(';'))
                .ToDictionary(p => new BigInteger(p[0], 16), p => (new DateTime(long.Parse(p[1]), DateTimeKind.Utc), int.Parse(p[2])))
            : [];

    public void Revoke(BigInteger serial, int reason = CrlReason.KeyCompromise)
    {
        if (Issued().All(c => !c.SerialNumber.Equals(serial)))
            throw new ArgumentException($"No certificate {serial.ToString(16)} was issued here.");
        File.AppendAllLines(PathOf("revoked.txt"), [$"{serial.ToString(16)};{DateTime.UtcNow.Ticks};{reason}"]);
    }

    public X509Crl Crl()
    {
        var g = new X509V2CrlGenerator();
        g.SetIssuerDN(Root.SubjectDN);
        g.SetThisUpdate(DateTime.UtcNow.AddMinutes(-1));
        g.SetNextUpdate(DateTime.UtcNow.AddHours(1));
        foreach (var (serial, (time, reason)) in Revoked())
            g.AddCrlEntry(serial, time, reason);
        g.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(DateTimeOffset.UtcNow.ToUnixTimeSeconds())));
        g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, Aki);
        return g.Generate(new Dstu4145.SignatureFactory(_key));
    }

    /// <summary>An OCSP answer (RFC 6960) for the certificates asked about, signed by the OCSP certificate.</summary>
    public byte[] Ocsp(byte[] request)
    {
        var (cert, key) = Service("ocsp");
        var revoked = Revoked();
        var issued = Issued().Select(c => c.SerialNumber).ToHashSet();
        var generator = new BasicOcspRespGenerator(new RespID(cert.SubjectDN));
        foreach (var req in new OcspReq(request).GetRequestList())
        {
            var id = req.GetCertID();
            CertificateStatus? status = !id.MatchesIssuer(Root) || !issued.Contains(id.SerialNumber) ? new UnknownStatus()
                : revoked.TryGetValue(id.SerialNumber, out var r) ? new RevokedStatus(r.Time, r.Reason)
                : CertificateStatus.Good;
            generator.AddResponse(id, status);
        }
        var basic = generator.Generate(new Dstu4145.SignatureFactory(key), [cert], DateTime.UtcNow);
        return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
    }

    /// <summary>A time stamp (RFC 3161) of the imprint asked for, signed by the TSP certificate.</summary>
    public byte[] TimeStamp(byte[] request)
    {
        var (cert, key) = Service("tsp");
        var req = TimeStampReq.GetInstance(request);
        var tstInfo = new TstInfo(Policy, req.MessageImprint, new DerInteger(NextSerial()), new Asn1GeneralizedTime(DateTime.UtcNow),
            null, null, req.Nonce, null, null);
        var token = Cms.Sign(tstInfo.GetEncoded(), PkcsObjectIdentifiers.IdCTTstInfo, true, Cms.Signer(key), Cms.DigestOid(key), cert, [cert]);
        return new TimeStampResp(new PkiStatusInfo(0), token).GetEncoded();
    }

    /// <summary>Answers a CMP general message asking for the issued certificates of these key ids.</summary>
    public byte[] CmpSearch(byte[] request)
    {
        var message = PkiMessage.GetInstance(request);
        var itav = GenMsgContent.GetInstance(message.Body.Content).ToInfoTypeAndValueArray().First(i => i.InfoType.Equals(CertSearch));
        var keyIds = Asn1Sequence.GetInstance(itav.InfoValue).Cast<Asn1Encodable>()
            .Select(k => Convert.ToHexString(Asn1OctetString.GetInstance(k).GetOctets())).ToHashSet();
        var found = Issued().Where(c => c.GetExtensionValue(X509Extensions.SubjectKeyIdentifier) is { } ski
            && keyIds.Contains(Convert.ToHexString(SubjectKeyIdentifier.GetInstance(Org.BouncyCastle.X509.Extension.X509ExtensionUtilities.FromExtensionValue(ski)).GetKeyIdentifier()))).ToList();
        Asn1Encodable value = DerNull.Instance;
        if (found.Count > 0)
        {
            var bundle = new Org.BouncyCastle.Cms.CmsSignedDataGenerator();
            bundle.AddCertificates(CollectionUtilities.CreateStore(found));
            value = new DerOctetString(bundle.Generate(new Org.BouncyCastle.Cms.CmsProcessableByteArray([])).GetEncoded());
        }
        var header = new PkiHeader(PkiHeader.CMP_2000, new GeneralName(Root.SubjectDN), message.Header.Sender);
        return new PkiMessage(header, new PkiBody(PkiBody.TYPE_GEN_REP, new GenRepContent(new InfoTypeAndValue(CertSearch, value)))).GetEncoded();
    }
}
