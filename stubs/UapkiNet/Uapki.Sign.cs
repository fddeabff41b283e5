using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace UapkiNet;

/// <summary>
/// Signing files as CMS / CAdES (BES; C with a signature time stamp and the references of the
/// chain and its CRL; A with their values and an archive time stamp), the time-stamp client
/// (RFC 3161), and checking signatures.
/// </summary>
public static partial class Uapki
{
    private static readonly DerObjectIdentifier SignatureTimeStamp = new("1.2.840.113549.1.9.16.2.14"),
        CertificateRefs = new("1.2.840.113549.1.9.16.2.21"), RevocationRefs = new("1.2.840.113549.1.9.16.2.22"),
        CertValues = new("1.2.840.113549.1.9.16.2.23"), RevocationValuesOid = new("1.2.840.113549.1.9.16.2.24"),
        ArchiveTimeStamp = new("1.2.840.113549.1.9.16.2.48"), TimeStamping = new("1.3.6.1.5.5.7.48.3");

    private static (DerObjectIdentifier Digest, string? Name) AlgorithmOf(SignAlgo algo) => algo switch
    {
        SignAlgo.ECDSAWithSHA384 => (NistObjectIdentifiers.IdSha384, "SHA384WITHECDSA"),
        SignAlgo.ECDSAWithSHA512 => (NistObjectIdentifiers.IdSha512, "SHA512WITHECDSA"),
        SignAlgo.ECDSAWithSHA256 => (NistObjectIdentifiers.IdSha256, "SHA256WITHECDSA"),
        SignAlgo.RSAWithSHA384 => (NistObjectIdentifiers.IdSha384, "SHA384WITHRSA"),
        SignAlgo.RSAWithSHA512 => (NistObjectIdentifiers.IdSha512, "SHA512WITHRSA"),
        SignAlgo.RSAWithSHA256 => (NistObjectIdentifiers.IdSha256, "SHA256WITHRSA"),
        _ => (Cms.Gost34311, null),
    };

    /// <summary>Revocation of a certificate: by OCSP when online and allowed, else by CRL.</summary>
    private static CertStatus Revocation(X509Certificate cert, X509Certificate issuer) =>
        !_config.Offline && !_config.ValidationByCrl && CertParser.OcspUris(cert).Count > 0 ? CheckByOcsp(cert, issuer) : CheckByCrl(cert, issuer);

    private static void CheckSigner(X509Certificate cert)
    {
        if (cert.NotAfter.ToUniversalTime() < DateTime.UtcNow)
            throw new UapkiException("The signer's certificate has expired.");
        var issuer = FindIssuer(cert) ?? throw new UapkiException("The certificate of the signer's CA was not found.");
        var status = Revocation(cert, issuer);
        if (status.Status == CertStatusCode.Revoked)
            throw new UapkiException($"The signer's certificate was revoked on {status.RevocationTime:dd.MM.yyyy HH:mm} UTC ({status.RevocationReason}).");
    }

    /// <summary>A time stamp token of the hash from the time-stamp service the certificate names.</summary>
    private static ContentInfo TimeStamp(X509Certificate cert, DerObjectIdentifier digestOid, byte[] hash)
    {
        string url = (CertParser.Extension(cert, X509Extensions.AuthorityInfoAccess) is { } aia
            ? AuthorityInformationAccess.GetInstance(aia).GetAccessDescriptions()
                .Where(a => a.AccessMethod.Equals(TimeStamping)).Select(a => a.AccessLocation.Name.ToString()).FirstOrDefault()
            : null) ?? throw new UapkiException("The signer's certificate names no time-stamp service.");
        if (_config.Offline)
            throw new UapkiException("A time stamp cannot be had while working offline.");
        var nonce = new DerInteger(new BigInteger(64, new Org.BouncyCastle.Security.SecureRandom()));
        var request = new TimeStampReq(new MessageImprint(new AlgorithmIdentifier(digestOid), hash), null, nonce, DerBoolean.True, null);
        byte[] answer;
        try
        {
            answer = PostAsync(url, request.GetEncoded(), "application/timestamp-query").GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            throw new UapkiException($"The time-stamp service {url} is not reachable: {e.Message}", e);
        }
        var response = TimeStampResp.GetInstance(answer);
        if (response.Status.Status.IntValueExact > 1 || response.TimeStampToken == null)
            throw new UapkiException($"The time-stamp service {url} refused the request.");
        return response.TimeStampToken;
    }

    /// <summary>The certificate and its issuers up to a self-signed one, as far as the pool holds them.</summary>
    private static List<X509Certificate> Chain(X509Certificate cert, List<X509Certificate> pool)
    {
        var chain = new List<X509Certificate> { cert };
        while (!chain[^1].IssuerDN.Equivalent(chain[^1].SubjectDN) && chain.Count < 10)
        {
            var last = chain[^1];
            var issuer = pool.FirstOrDefault(c => c.SubjectDN.Equivalent(last.IssuerDN) && IsSignedBy(last, Dstu4145.PublicKey(c.SubjectPublicKeyInfo)));
            if (issuer == null)
                break;
            chain.Add(issuer);
        }
        return chain;
    }

    private static OtherHash Hash(DerObjectIdentifier digestOid, byte[] data) =>
        new(new OtherHashAlgAndValue(new AlgorithmIdentifier(digestOid), new DerOctetString(Cms.Digest(digestOid, data))));

    /// <summary>The unsigned attributes of the CAdES format: time stamp, references, values, archive time stamp.</summary>
    private static Asn1EncodableVector Unsigned(SignatureFormat format, byte[] content, byte[] signature, X509Certificate cert, DerObjectIdentifier digestOid)
    {
        var attributes = new Asn1EncodableVector();
        if (format is not (SignatureFormat.CAdES_C or SignatureFormat.CAdES_A))
            return attributes;
        attributes.Add(Cms.Attribute(SignatureTimeStamp, TimeStamp(cert, digestOid, Cms.Digest(digestOid, signature))));
        var chain = Chain(cert, [.. Certs(false).Select(c => c.Cert)]).Skip(1).ToList();
        var issuer = chain.FirstOrDefault() ?? throw new UapkiException("The certificate of the signer's CA was not found.");
        var crl = IssuerCrls(cert)[0];
        attributes.Add(Cms.Attribute(CertificateRefs, new DerSequence(chain.Select(c => (Asn1Encodable)new OtherCertID(Hash(digestOid, c.GetEncoded()),
            new IssuerSerial(new GeneralNames(new GeneralName(c.IssuerDN)), new DerInteger(c.SerialNumber)))).ToArray())));
        attributes.Add(Cms.Attribute(RevocationRefs, new DerSequence(new CrlOcspRef(
            new CrlListID(new CrlValidatedID(Hash(digestOid, crl.GetEncoded()))), null, null))));
        if (format == SignatureFormat.CAdES_A)
        {
            attributes.Add(Cms.Attribute(CertValues, new DerSequence(chain.Select(c => (Asn1Encodable)c.CertificateStructure).ToArray())));
            attributes.Add(Cms.Attribute(RevocationValuesOid, new RevocationValues([crl.CertificateList], null, null)));
            // The archive time stamp covers the content, the signature and all that the attributes before it hold.
            byte[] archived = [.. content, .. signature, .. new DerSequence(attributes).GetEncoded()];
            attributes.Add(Cms.Attribute(ArchiveTimeStamp, TimeStamp(cert, digestOid, Cms.Digest(digestOid, archived))));
        }
        return attributes;
    }

    /// <summary>Signs each file with the selected key, writing FILE.p7s beside it.</summary>
    public static void SignFiles(string[] files, SignAlgo signAlgo, SignatureFormat format, bool detached, bool includeCert, bool skipCertValidation)
    {
        var key = SelectedStoredKey();
        var cert = FindCert(SelectedKey!.Cert?.CertId ?? throw new UapkiException("The selected key has no certificate."));
        if (!skipCertValidation)
            CheckSigner(cert);
        var (digestOid, name) = AlgorithmOf(key.Algo == KeyAlgo.Dstu4145 ? SignAlgo.DSTU4145WithGOST34311 : signAlgo);
        var signer = Cms.Signer(PrivateKey(key), name);
        foreach (string file in files)
        {
            byte[] content = File.ReadAllBytes(file);
            var signerInfo = Cms.SignerInfo(content, CmsObjectIdentifiers.Data, signer, digestOid, cert, format != SignatureFormat.CMS,
                signature => Unsigned(format, content, signature, cert, digestOid));
            var signed = Cms.Assemble(content, CmsObjectIdentifiers.Data, !detached, digestOid, includeCert ? [cert] : [], [signerInfo]);
            File.WriteAllBytes(file + ".p7s", signed.GetEncoded(Asn1Encodable.Der));
        }
    }

    private static T? Unsigned<T>(SignerInfo signer, DerObjectIdentifier type, Func<Asn1Encodable, T> parse) where T : class =>
        signer.UnauthenticatedAttributes?.Cast<Asn1Encodable>().Select(CmsAttribute.GetInstance)
            .FirstOrDefault(a => a.AttrType.Equals(type)) is { } attribute ? parse(attribute.AttrValues[0]) : null;

    private static string FormatOf(SignerInfo signer, AttributeTable signed) =>
        Unsigned(signer, ArchiveTimeStamp, a => a) != null ? "CAdES-A"
        : Unsigned(signer, CertificateRefs, a => a) != null ? "CAdES-C"
        : Unsigned(signer, SignatureTimeStamp, a => a) != null ? "CAdES-T"
        : signed[Cms.SigningCertificateV2] != null ? "CAdES-BES" : "CMS";

    /// <summary>Checks a time stamp token: its TSA's signature and that it stamps this hash.</summary>
    private static TimeStampInfo CheckTimeStamp(ContentInfo token, byte[] stamped)
    {
        var signedData = SignedData.GetInstance(token.Content);
        var tstInfo = TstInfo.GetInstance(Asn1OctetString.GetInstance(signedData.EncapContentInfo.Content).GetOctets());
        var signer = SignerInfo.GetInstance(signedData.SignerInfos[0]);
        var tsa = signedData.Certificates?.Cast<Asn1Encodable>().Select(c => new X509Certificate(X509CertificateStructure.GetInstance(c))).FirstOrDefault();
        var imprint = tstInfo.MessageImprint;
        bool signatureValid = tsa != null && Cms.RawVerify(Dstu4145.PublicKey(tsa.SubjectPublicKeyInfo), signer.DigestEncryptionAlgorithm,
            signer.AuthenticatedAttributes.GetEncoded(Asn1Encodable.Der), signer.EncryptedDigest.GetOctets())
            && new AttributeTable(signer.AuthenticatedAttributes)[CmsAttributes.MessageDigest] is { } md
            && Asn1OctetString.GetInstance(md.AttrValues[0]).GetOctets().AsSpan().SequenceEqual(Cms.Digest(signer.DigestAlgorithm.Algorithm, tstInfo.GetEncoded()));
        return new TimeStampInfo
        {
            StatusSignature = signatureValid ? "VALID" : "INVALID",
            StatusDigest = imprint.GetHashedMessage().AsSpan().SequenceEqual(Cms.Digest(imprint.HashAlgorithm.Algorithm, stamped)) ? "VALID" : "INVALID",
            GenTime = tstInfo.GenTime.ToDateTime().ToUniversalTime(),
        };
    }

    private static SignatureData VerifySigner(SignerInfo signer, byte[] content, List<X509Certificate> embedded)
    {
        var signed = new AttributeTable(signer.AuthenticatedAttributes);
        var digestOid = signer.DigestAlgorithm.Algorithm;
        var data = new SignatureData { SignatureFormat = FormatOf(signer, signed), Status = "INDETERMINATE" };
        data.StatusMessageDigest = signed[CmsAttributes.MessageDigest] is { } md
            && Asn1OctetString.GetInstance(md.AttrValues[0]).GetOctets().AsSpan().SequenceEqual(Cms.Digest(digestOid, content)) ? "VALID" : "INVALID";
        if (signed[CmsAttributes.SigningTime] is { } st)
            data.SigningTime = Org.BouncyCastle.Asn1.Cms.Time.GetInstance(st.AttrValues[0]).ToDateTime().ToUniversalTime();

        var pool = embedded.Concat(Unsigned(signer, CertValues, a => Asn1Sequence.GetInstance(a).Cast<Asn1Encodable>()
            .Select(c => new X509Certificate(X509CertificateStructure.GetInstance(c))).ToList()) ?? [])
            .Concat(Certs(false).Select(c => c.Cert)).ToList();
        var sid = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber.GetInstance(signer.SignerID.ID);
        var cert = pool.FirstOrDefault(c => c.IssuerDN.Equivalent(sid.Issuer) && c.SerialNumber.Equals(sid.SerialNumber.Value));
        if (cert == null)
        {
            data.StatusSignature = "INDETERMINATE";
            data.ExpectedCerts = [new ExpectedCert { Entity = "signer", SerialNumber = sid.SerialNumber.Value.ToString(16).ToUpperInvariant(), Issuer = CertParser.Name(sid.Issuer) }];
            return data;
        }
        data.SignerCertId = ImportCert(cert.GetEncoded(), false, false)!.CertId;
        byte[] signature = signer.EncryptedDigest.GetOctets();
        data.StatusSignature = Cms.RawVerify(Dstu4145.PublicKey(cert.SubjectPublicKeyInfo), signer.DigestEncryptionAlgorithm,
            signer.AuthenticatedAttributes.GetEncoded(Asn1Encodable.Der), signature) ? "VALID" : "INVALID";
        data.SignatureTS = Unsigned(signer, SignatureTimeStamp, a => CheckTimeStamp(ContentInfo.GetInstance(a), signature));

        var chain = Chain(cert, pool);
        data.CertificateChain = [.. chain.Select(c => new ChainCert
        {
            CertId = IdOf(c.GetEncoded()),
            SelfSigned = c.IssuerDN.Equivalent(c.SubjectDN) && IsSignedBy(c, Dstu4145.PublicKey(c.SubjectPublicKeyInfo)),
            Trusted = _trustedIds.Contains(IdOf(c.GetEncoded())),
        })];
        if (chain.Count == 1 && !data.CertificateChain[0].SelfSigned)
        {
            data.ExpectedCerts = [new ExpectedCert { Entity = "CA", KeyId = CertParser.AuthorityKeyId(cert), Issuer = CertParser.Name(cert.IssuerDN) }];
            return data;
        }
        // Revocation values the signature carries are used before the caches and the network.
        var carried = Unsigned(signer, RevocationValuesOid, a => RevocationValues.GetInstance(a).GetCrlVals().Select(l => new X509Crl(l)).ToList()) ?? [];
        foreach (var crl in carried.Where(c => !Crls().Any(k => k.Id == IdOf(c.GetEncoded()))))
            ImportCrl(crl.GetEncoded(), false);
        try
        {
            var status = Revocation(cert, chain[1]);
            data.Status = status.Status == CertStatusCode.Good && status.SignatureValid ? "TOTAL-VALID" : "TOTAL-FAILED";
        }
        catch (UapkiException)
        {
            data.ExpectedCrls = [new ExpectedCrl { Issuer = CertParser.Name(cert.IssuerDN),
                Url = CertParser.Uris(CertParser.Extension(cert, X509Extensions.CrlDistributionPoints)).FirstOrDefault() }];
        }
        return data;
    }

    /// <summary>Checks every signature of a CMS SignedData; a detached one against the content given.</summary>
    public static ValidationResult Verify(byte[] signature, byte[]? content)
    {
        SignedData signedData;
        try
        {
            var info = ContentInfo.GetInstance(Asn1Object.FromByteArray(signature));
            if (!info.ContentType.Equals(CmsObjectIdentifiers.SignedData))
                throw new UapkiException("The file holds no signature.");
            signedData = SignedData.GetInstance(info.Content);
        }
        catch (Exception e) when (e is not UapkiException)
        {
            throw new UapkiException("The file holds no signature.", e);
        }
        byte[] data = signedData.EncapContentInfo.Content is Asn1OctetString inside ? inside.GetOctets()
            : content ?? throw new UapkiException("The signature is detached: the signed file is needed beside it.");
        var embedded = signedData.Certificates?.Cast<Asn1Encodable>().Select(c => new X509Certificate(X509CertificateStructure.GetInstance(c))).ToList() ?? [];
        return new ValidationResult { SignatureInfos = [.. signedData.SignerInfos.Cast<Asn1Encodable>().Select(s => VerifySigner(SignerInfo.GetInstance(s), data, embedded))] };
    }
}
