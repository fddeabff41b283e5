/*
 * Provides DSTU 4145 keys, hashes and signatures on top of BouncyCastle. Public keys are kept
 * negated and stored as a byte-reversed point inside an octet string. A signature is an octet
 * string holding s in its first half and r in its second. Small calculator classes adapt Sign and
 * Verify to BouncyCastle's signature and verifier factories.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace UapkiNet;

/// <summary>
/// What BouncyCastle leaves out of DSTU 4145: the key's encoding in certificates (the little-endian
/// variant) and signatures over a GOST 34.311 hash, as signature and verifier factories for X.509.
/// </summary>
public static class Dstu4145
{
    public static readonly DerObjectIdentifier AlgorithmOid = UAObjectIdentifiers.dstu4145le;

    public static ECNamedDomainParameters Curve(DerObjectIdentifier oid) =>
        new(oid, Dstu4145NamedCurves.GetByOid(oid) ?? throw new UapkiException($"Unknown DSTU 4145 curve {oid}."));

    /// <summary>A key pair on the curve; DSTU 4145's public key is -d*G.</summary>
    public static AsymmetricCipherKeyPair GenerateKeyPair(DerObjectIdentifier curveOid)
    {
        var generator = new ECKeyPairGenerator("EC");
        generator.Init(new ECKeyGenerationParameters(Curve(curveOid), new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        var pub = (ECPublicKeyParameters)pair.Public;
        return new AsymmetricCipherKeyPair(new ECPublicKeyParameters("EC", pub.Q.Negate().Normalize(), pub.Parameters), pair.Private);
    }

    public static SubjectPublicKeyInfo ToSpki(ECPublicKeyParameters key) =>
        new(new AlgorithmIdentifier(AlgorithmOid, new Dstu4145Params(((ECNamedDomainParameters)key.Parameters).Name)),
            new DerOctetString(Arrays.Reverse(Dstu4145PointEncoder.EncodePoint(key.Q))).GetEncoded());

    /// <summary>The public key of a certificate or request, whatever its algorithm.</summary>
    public static AsymmetricKeyParameter PublicKey(SubjectPublicKeyInfo spki)
    {
        if (!spki.Algorithm.Algorithm.Equals(AlgorithmOid))
            return PublicKeyFactory.CreateKey(spki);
        var curve = Curve(Dstu4145Params.GetInstance(spki.Algorithm.Parameters).NamedCurve);
        byte[] point = Arrays.Reverse(Asn1OctetString.GetInstance(spki.ParsePublicKey()).GetOctets());
        return new ECPublicKeyParameters("EC", Dstu4145PointEncoder.DecodePoint(curve.Curve, point), curve);
    }

    public static byte[] Hash(byte[] data)
    {
        var digest = new Gost3411Digest();
        digest.BlockUpdate(data, 0, data.Length);
        byte[] hash = new byte[digest.GetDigestSize()];
        digest.DoFinal(hash, 0);
        return hash;
    }

    /// <summary>The signature of data's hash: s and r, each half of an octet string.</summary>
    public static byte[] Sign(ECPrivateKeyParameters key, byte[] data)
    {
        var signer = new Dstu4145Signer();
        signer.Init(true, new ParametersWithRandom(key, new SecureRandom()));
        BigInteger[] rs = signer.GenerateSignature(Hash(data));
        int half = (key.Parameters.N.BitLength + 7) / 8;
        byte[] value = new byte[half * 2];
        rs[1].ToByteArrayUnsigned().CopyTo(value, half - rs[1].ToByteArrayUnsigned().Length);
        rs[0].ToByteArrayUnsigned().CopyTo(value, value.Length - rs[0].ToByteArrayUnsigned().Length);
        return new DerOctetString(value).GetEncoded();
    }

    public static bool Verify(ECPublicKeyParameters key, byte[] data, byte[] signature)
    {
        try
        {
            byte[] value = Asn1OctetString.GetInstance(signature).GetOctets();
            int half = value.Length / 2;
            var signer = new Dstu4145Signer();
            signer.Init(false, key);
            return signer.VerifySignature(Hash(data),
                new BigInteger(1, value, half, half), new BigInteger(1, value, 0, half));
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    private sealed class Calculator<T>(System.Func<byte[], T> result) : IStreamCalculator<T>
    {
        private readonly MemoryStream _data = new();
        public Stream Stream => _data;
        public T GetResult() => result(_data.ToArray());
    }

    private sealed class BlockResult(byte[] value) : IBlockResult
    {
        public byte[] Collect() => value;
        public int Collect(byte[] buf, int off) { value.CopyTo(buf, off); return value.Length; }
        public int Collect(System.Span<byte> output) { value.AsSpan().CopyTo(output); return value.Length; }
        public int GetMaxResultLength() => value.Length;
    }

    private sealed class Verifier(System.Func<byte[], bool> check) : IVerifier
    {
        public bool IsVerified(byte[] data) => check(data);
        public bool IsVerified(byte[] source, int off, int length) => check(Arrays.CopyOfRange(source, off, off + length));
    }

    public sealed class SignatureFactory(ECPrivateKeyParameters key) : ISignatureFactory
    {
        public object AlgorithmDetails => new AlgorithmIdentifier(AlgorithmOid);
        public IStreamCalculator<IBlockResult> CreateCalculator() => new Calculator<IBlockResult>(data => new BlockResult(Sign(key, data)));
    }

    /// <summary>Checks DSTU 4145 signatures itself and hands other algorithms to BouncyCastle.</summary>
    public sealed class VerifierProvider(AsymmetricKeyParameter key) : IVerifierFactoryProvider, IVerifierFactory
    {
        private AlgorithmIdentifier? _algorithm;
        public object AlgorithmDetails => _algorithm!;

        public IVerifierFactory CreateVerifierFactory(object algorithmDetails)
        {
            _algorithm = (AlgorithmIdentifier)algorithmDetails;
            return _algorithm.Algorithm.Equals(AlgorithmOid)
                ? this
                : new Org.BouncyCastle.Crypto.Operators.Asn1VerifierFactoryProvider(key).CreateVerifierFactory(algorithmDetails);
        }

        public IStreamCalculator<IVerifier> CreateCalculator() =>
            new Calculator<IVerifier>(data => new Verifier(signature => key is ECPublicKeyParameters ec && Verify(ec, data, signature)));
    }
}
