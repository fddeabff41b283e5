using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using BcKeyParameter = Org.BouncyCastle.Crypto.Parameters.KeyParameter;

namespace UapkiNet;

/// <summary>
/// Encryption for certificate holders as CMS EnvelopedData: per recipient, DSTU 4145 key agreement
/// (cofactor Diffie-Hellman with an ephemeral key on the recipient's curve), a key-encryption key
/// from the KDF the OID names (GOST 34.311 or DSTU 7564 hash), the content key wrapped with it,
/// and the content encrypted with Kalyna (DSTU 7624) or GOST 28147-89 in CFB mode.
/// </summary>
public static partial class Uapki
{
    private const string Kalyna = "1.2.804.2.1.1.1.1.1.3.3.2", Gost28147 = "1.2.804.2.1.1.1.1.1.1.3";
    private const string KdfGost34311 = "1.2.804.2.1.1.1.1.3.4", KdfDstu7564 = "1.2.804.2.1.1.1.1.3.7";
    private static readonly DerObjectIdentifier KalynaWrap = UAObjectIdentifiers.dstu7624kw_256, GostWrap = new("1.2.804.2.1.1.1.1.1.1.5");

    private static IBufferedCipher ContentCipher(string oid, bool encrypt, byte[] key, byte[] iv)
    {
        IBlockCipher engine = oid == Kalyna ? new Dstu7624Engine(256) : new Gost28147Engine();
        var cipher = new BufferedBlockCipher(new CfbBlockCipher(engine, engine.GetBlockSize() * 8));
        cipher.Init(encrypt, new ParametersWithIV(new BcKeyParameter(key), iv));
        return cipher;
    }

    /// <summary>The key-encryption key: the KDF's hash of the shared secret and the CMS shared info.</summary>
    private static byte[] Kek(string kdfOid, ECPrivateKeyParameters own, ECPublicKeyParameters other, AlgorithmIdentifier wrap, byte[] ukm)
    {
        var agreement = new ECDHCBasicAgreement();
        agreement.Init(own);
        byte[] z = agreement.CalculateAgreement(other).ToByteArrayUnsigned();
        byte[] sharedInfo = new DerSequence(wrap, new DerTaggedObject(true, 0, new DerOctetString(ukm)),
            new DerTaggedObject(true, 2, new DerOctetString([0, 0, 1, 0]))).GetEncoded();
        IDigest digest = kdfOid == KdfDstu7564 ? new Dstu7564Digest(256) : new Gost3411Digest();
        digest.BlockUpdate(z, 0, z.Length);
        digest.BlockUpdate(sharedInfo, 0, sharedInfo.Length);
        byte[] kek = new byte[32];
        digest.DoFinal(kek, 0);
        return kek;
    }

    private static byte[] Wrap(bool wrap, DerObjectIdentifier algorithm, byte[] kek, byte[] key, byte[] ukm)
    {
        if (algorithm.Equals(KalynaWrap))
        {
            var engine = new Dstu7624WrapEngine(256);
            engine.Init(wrap, new BcKeyParameter(kek));
            return wrap ? engine.Wrap(key, 0, key.Length) : engine.Unwrap(key, 0, key.Length);
        }
        // GOST 28147-89 key wrap: the key encrypted block by block, and its MAC under the UKM.
        var ecb = new Gost28147Engine();
        ecb.Init(wrap, new BcKeyParameter(kek));
        byte[] output = new byte[32];
        for (int i = 0; i < 32; i += 8)
            ecb.ProcessBlock(key, i, output, i);
        byte[] plain = wrap ? key : output;
        var mac = new Gost28147Mac();
        mac.Init(new ParametersWithIV(new BcKeyParameter(kek), ukm[..8]));
        mac.BlockUpdate(plain, 0, 32);
        byte[] tag = new byte[4];
        mac.DoFinal(tag, 0);
        if (wrap)
            return [.. output, .. tag];
        if (!tag.AsSpan().SequenceEqual(key.AsSpan(32, 4)))
            throw new InvalidCipherTextException("The wrapped key's MAC does not match.");
        return output;
    }

    public static byte[] Encrypt(byte[] data, List<string> recipientCertIds, string cipherOid, string kdfOid)
    {
        if (cipherOid != Kalyna && cipherOid != Gost28147 || kdfOid != KdfGost34311 && kdfOid != KdfDstu7564)
            throw new UapkiException($"The cipher {cipherOid} with the KDF {kdfOid} is not supported.");
        var random = new SecureRandom();
        byte[] cek = SecureRandom.GetNextBytes(random, 32);
        byte[] iv = SecureRandom.GetNextBytes(random, cipherOid == Kalyna ? 32 : 8);
        var wrapOid = cipherOid == Kalyna ? KalynaWrap : GostWrap;
        var recipients = new List<Asn1Encodable>();
        foreach (string certId in recipientCertIds)
        {
            var cert = FindCert(certId);
            if (Dstu4145.PublicKey(cert.SubjectPublicKeyInfo) is not ECPublicKeyParameters recipient || !Cms.IsDstu(recipient))
                throw new UapkiException($"The certificate of \"{CertParser.Name(cert.SubjectDN).CN}\" has no DSTU 4145 key for key agreement.");
            var ephemeral = Dstu4145.GenerateKeyPair(((ECNamedDomainParameters)recipient.Parameters).Name);
            byte[] ukm = SecureRandom.GetNextBytes(random, 64);
            var wrap = new AlgorithmIdentifier(wrapOid);
            byte[] encryptedKey = Wrap(true, wrapOid, Kek(kdfOid, (ECPrivateKeyParameters)ephemeral.Private, recipient, wrap, ukm), cek, ukm);
            var spki = Dstu4145.ToSpki((ECPublicKeyParameters)ephemeral.Public);
            recipients.Add(new RecipientInfo(new KeyAgreeRecipientInfo(
                new OriginatorIdentifierOrKey(new OriginatorPublicKey(spki.Algorithm, spki.PublicKey)), new DerOctetString(ukm),
                new AlgorithmIdentifier(new DerObjectIdentifier(kdfOid), wrap),
                new DerSequence(new RecipientEncryptedKey(new KeyAgreeRecipientIdentifier(
                    new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber)), new DerOctetString(encryptedKey))))));
        }
        var content = new EncryptedContentInfo(CmsObjectIdentifiers.Data, new AlgorithmIdentifier(new DerObjectIdentifier(cipherOid), new DerOctetString(iv)),
            new DerOctetString(ContentCipher(cipherOid, true, cek, iv).DoFinal(data)));
        return new ContentInfo(CmsObjectIdentifiers.EnvelopedData, new EnvelopedData(null, new DerSet(recipients.ToArray()), content, (Asn1Set?)null)).GetEncoded(Asn1Encodable.Der);
    }

    /// <summary>Decrypts data encrypted for the selected key's certificate.</summary>
    public static byte[] Decrypt(byte[] data)
    {
        var key = SelectedStoredKey();
        var cert = FindCert(SelectedKey!.Cert?.CertId ?? throw new UapkiException("The selected key has no certificate."));
        EnvelopedData enveloped;
        try
        {
            var info = ContentInfo.GetInstance(Asn1Object.FromByteArray(data));
            enveloped = EnvelopedData.GetInstance(info.ContentType.Equals(CmsObjectIdentifiers.EnvelopedData) ? info.Content : throw new ArgumentException());
        }
        catch (Exception e)
        {
            throw new UapkiException("The file is not encrypted data.", e);
        }
        foreach (var recipientInfo in enveloped.RecipientInfos.Cast<Asn1Encodable>().Select(r => RecipientInfo.GetInstance(r).Info).OfType<Asn1Encodable>())
        {
            var agree = KeyAgreeRecipientInfo.GetInstance(recipientInfo);
            var mine = agree.RecipientEncryptedKeys.Cast<Asn1Encodable>().Select(RecipientEncryptedKey.GetInstance).FirstOrDefault(r =>
                r.Identifier.IssuerAndSerialNumber is { } id && id.Issuer.Equivalent(cert.IssuerDN) && id.SerialNumber.Value.Equals(cert.SerialNumber));
            if (mine == null)
                continue;
            try
            {
                var originator = OriginatorPublicKey.GetInstance(agree.Originator.OriginatorKey);
                var ephemeral = (ECPublicKeyParameters)Dstu4145.PublicKey(new SubjectPublicKeyInfo(originator.Algorithm, originator.PublicKey));
                var wrap = AlgorithmIdentifier.GetInstance(agree.KeyEncryptionAlgorithm.Parameters);
                byte[] ukm = agree.UserKeyingMaterial.GetOctets();
                byte[] kek = Kek(agree.KeyEncryptionAlgorithm.Algorithm.Id, (ECPrivateKeyParameters)PrivateKey(key), ephemeral, wrap, ukm);
                byte[] cek = Wrap(false, wrap.Algorithm, kek, mine.EncryptedKey.GetOctets(), ukm);
                var content = enveloped.EncryptedContentInfo;
                byte[] iv = Asn1OctetString.GetInstance(content.ContentEncryptionAlgorithm.Parameters).GetOctets();
                return ContentCipher(content.ContentEncryptionAlgorithm.Algorithm.Id, false, cek, iv).DoFinal(content.EncryptedContent.GetOctets());
            }
            catch (Exception e)
            {
                throw new UapkiException("The encrypted data is damaged: " + e.Message, e);
            }
        }
        throw new UapkiException("The file was not encrypted for this key's certificate.");
    }
}
