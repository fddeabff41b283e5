using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace UapkiNet;

/// <summary>
/// Key storages: a key file, or a token. The file is a container of this library's own: its keys
/// and their certificates as JSON, encrypted with AES-256-GCM under a key that PBKDF2-SHA256 derives
/// from the password. The token is a device; its stand-in is a software token: the key files (*.dat)
/// in the folder Config.TokenDir names.
/// </summary>
public static partial class Uapki
{
    private const uint PasswordMinLen = 6, PasswordMaxLen = 64;
    private const int Iterations = 100_000;

    private sealed class StoredKey
    {
        public string Label { get; set; } = "";
        public string Application { get; set; } = "";
        public KeyAlgo Algo { get; set; }
        public string Param { get; set; } = "";
        public bool KeyAgreement { get; set; }
        public byte[] PrivateKey { get; set; } = [];
        public List<byte[]> Certs { get; set; } = [];
    }

    private sealed class Container
    {
        public string Format { get; set; } = "ralnoza-keys-1";
        public byte[] Salt { get; set; } = [];
        public byte[] Nonce { get; set; } = [];
        public byte[] Data { get; set; } = [];
        public byte[] Tag { get; set; } = [];
    }

    public static OpenedStorage? OpenedKeyStorage { get; private set; }
    public static SelectedKeyInfo? SelectedKey { get; private set; }

    private static string? _storagePath;
    private static string _password = "";
    private static bool _readWrite;
    private static List<StoredKey> _keys = [];

    private static readonly List<MechanismInfo> Mechanisms =
    [
        new() { Algo = KeyAlgo.Dstu4145, SignAlgos = [SignAlgo.DSTU4145WithGOST34311] },
        new() { Algo = KeyAlgo.Ecdsa, SignAlgos = [SignAlgo.ECDSAWithSHA256, SignAlgo.ECDSAWithSHA384, SignAlgo.ECDSAWithSHA512] },
        new() { Algo = KeyAlgo.Rsa, SignAlgos = [SignAlgo.RSAWithSHA256, SignAlgo.RSAWithSHA384, SignAlgo.RSAWithSHA512] },
    ];

    public static List<StorageEntry> GetStorages()
    {
        string? dir = _config.TokenDir;
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            return [];
        return [.. Directory.GetFiles(dir, "*.dat").Order().Select(f => new StorageEntry
        {
            Model = "Software token",
            Number = Convert.ToHexString(SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(f))))[..8],
            Name = Path.GetFileNameWithoutExtension(f),
            Path = f,
        })];
    }

    private static byte[] DeriveKey(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);

    private static void Save()
    {
        var container = new Container { Salt = RandomNumberGenerator.GetBytes(16), Nonce = RandomNumberGenerator.GetBytes(12) };
        byte[] plain = JsonSerializer.SerializeToUtf8Bytes(_keys);
        container.Data = new byte[plain.Length];
        container.Tag = new byte[16];
        using (var aes = new AesGcm(DeriveKey(_password, container.Salt), 16))
            aes.Encrypt(container.Nonce, plain, container.Data, container.Tag);
        File.WriteAllBytes(_storagePath!, JsonSerializer.SerializeToUtf8Bytes(container));
    }

    /// <summary>Opens a key file or token; with create, makes a new empty one there.</summary>
    public static void OpenStorage(string path, string password, bool readWrite, bool create)
    {
        CloseStorage();
        if (create)
        {
            if (password.Length < PasswordMinLen || password.Length > PasswordMaxLen)
                throw new UapkiException($"The password must be {PasswordMinLen} to {PasswordMaxLen} characters long.");
            (_storagePath, _password, _keys) = (path, password, []);
            Save();
        }
        else
        {
            Container container;
            try
            {
                container = JsonSerializer.Deserialize<Container>(File.ReadAllBytes(path)) ?? throw new UapkiException("The key storage is empty.");
            }
            catch (Exception e) when (e is not UapkiException)
            {
                throw new UapkiException("The file is not a key storage: " + e.Message, e) { IsWrongPassword = e is JsonException };
            }
            byte[] plain = new byte[container.Data.Length];
            try
            {
                using var aes = new AesGcm(DeriveKey(password, container.Salt), 16);
                aes.Decrypt(container.Nonce, container.Data, container.Tag, plain);
            }
            catch (CryptographicException e)
            {
                throw new UapkiException("Wrong password or damaged key storage.", e) { IsWrongPassword = true };
            }
            (_storagePath, _password, _keys) = (path, password, JsonSerializer.Deserialize<List<StoredKey>>(plain) ?? []);
        }
        _readWrite = readWrite;
        OpenedKeyStorage = new OpenedStorage
        {
            Storage = new StorageData { PasswordMinLen = PasswordMinLen, PasswordMaxLen = PasswordMaxLen },
            StorageInfo = new StorageInfoData { Mechanisms = Mechanisms },
        };
        UpdateKeysInOpenedStorage(true);
    }

    public static void CloseStorage()
    {
        (_storagePath, _password, _keys) = (null, "", []);
        OpenedKeyStorage = null;
        SelectedKey = null;
    }

    private static void CheckWritable()
    {
        if (OpenedKeyStorage == null)
            throw new UapkiException("No key storage is open.");
        if (!_readWrite)
            throw new UapkiException("The key storage is open for reading only.");
    }

    private static AsymmetricKeyParameter PrivateKey(StoredKey key) => key.Algo == KeyAlgo.Dstu4145
        ? new ECPrivateKeyParameters("EC", new BigInteger(1, key.PrivateKey), Dstu4145.Curve(new DerObjectIdentifier(key.Param)))
        : PrivateKeyFactory.CreateKey(key.PrivateKey);

    private static SubjectPublicKeyInfo PublicKeyInfo(StoredKey key)
    {
        var priv = PrivateKey(key);
        if (priv is RsaPrivateCrtKeyParameters rsa)
            return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent));
        var ec = (ECPrivateKeyParameters)priv;
        var q = ec.Parameters.G.Multiply(ec.D).Normalize();
        return key.Algo == KeyAlgo.Dstu4145
            ? Dstu4145.ToSpki(new ECPublicKeyParameters("EC", q.Negate().Normalize(), ec.Parameters))
            : SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(new ECPublicKeyParameters("EC", q, ec.Parameters));
    }

    /// <summary>The key id a CA puts into the subject key identifier: the GOST 34.311 hash of the public key.</summary>
    internal static string KeyIdOf(SubjectPublicKeyInfo spki) => Convert.ToHexString(Dstu4145.Hash(spki.PublicKey.GetBytes()));

    private static KeyParam ParamOf(StoredKey key) => key.Algo switch
    {
        KeyAlgo.Dstu4145 => KeyParam.DSTU4145_M233 + (int.Parse(key.Param[(key.Param.LastIndexOf('.') + 1)..]) - 5),
        KeyAlgo.Ecdsa => key.Param switch { "1.3.132.0.34" => KeyParam.ECDSA_P384, "1.3.132.0.35" => KeyParam.ECDSA_P521, _ => KeyParam.ECDSA_P256 },
        _ => Enum.Parse<KeyParam>("RSA_" + key.Param),
    };

    private static bool SameKey(X509Certificate cert, SubjectPublicKeyInfo spki) =>
        cert.SubjectPublicKeyInfo.PublicKey.GetBytes().AsSpan().SequenceEqual(spki.PublicKey.GetBytes());

    public static void UpdateKeysInOpenedStorage(bool withCerts)
    {
        if (OpenedKeyStorage == null)
            throw new UapkiException("No key storage is open.");
        var cached = withCerts ? Certs(false) : [];
        OpenedKeyStorage.Storage.Keys = [.. _keys.Select(k =>
        {
            var spki = PublicKeyInfo(k);
            var certs = k.Certs.Select(c => new X509CertificateParser().ReadCertificate(c))
                .Concat(cached.Select(c => c.Cert).Where(c => SameKey(c, spki)))
                .DistinctBy(c => IdOf(c.GetEncoded()))
                .Select(c => CertParser.ShortInfo(c, IdOf(c.GetEncoded())))
                .OrderByDescending(c => c.Validity.NotAfter).ToList();
            return new Key
            {
                Id = KeyIdOf(spki),
                KeyId2 = Convert.ToHexString(SHA1.HashData(spki.PublicKey.GetBytes())),
                Label = k.Label,
                KeyAgreement = k.KeyAgreement,
                KeyAlgo = k.Algo,
                KeyParam = ParamOf(k),
                Certs = certs,
            };
        })];
    }

    private static StoredKey FindKey(string keyId) =>
        _keys.FirstOrDefault(k => KeyIdOf(PublicKeyInfo(k)) == keyId) ?? throw new UapkiException($"Key {keyId} is not in the storage.");

    /// <summary>Selects a key for signing or decrypting, with the given certificate of it, or its newest.</summary>
    public static void SelectKey(string keyId, string? certId = null)
    {
        UpdateKeysInOpenedStorage(true);
        var key = OpenedKeyStorage!.Storage.Keys!.FirstOrDefault(k => k.Id == keyId) ?? throw new UapkiException($"Key {keyId} is not in the storage.");
        SelectedKey = new SelectedKeyInfo { Key = key, Cert = key.Certs?.FirstOrDefault(c => certId == null || c.CertId == certId) };
    }

    public static void DeleteKey(Key key)
    {
        CheckWritable();
        _keys.Remove(FindKey(key.Id));
        Save();
        if (SelectedKey?.Key?.Id == key.Id)
            SelectedKey = null;
    }

    public static string GenerateKey(string label, string application, string algoOid, string paramOid, bool forKeyAgreement)
    {
        CheckWritable();
        var stored = new StoredKey { Label = label, Application = application, Param = paramOid, KeyAgreement = forKeyAgreement };
        if (algoOid == KeyAlgo.Dstu4145.Oid())
        {
            stored.Algo = KeyAlgo.Dstu4145;
            stored.PrivateKey = ((ECPrivateKeyParameters)Dstu4145.GenerateKeyPair(new DerObjectIdentifier(paramOid)).Private).D.ToByteArrayUnsigned();
        }
        else
        {
            IAsymmetricCipherKeyPairGenerator generator;
            if (algoOid == KeyAlgo.Ecdsa.Oid())
            {
                stored.Algo = KeyAlgo.Ecdsa;
                generator = new ECKeyPairGenerator("EC");
                generator.Init(new ECKeyGenerationParameters(new DerObjectIdentifier(paramOid), new SecureRandom()));
            }
            else
            {
                stored.Algo = KeyAlgo.Rsa;
                generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(new SecureRandom(), int.Parse(paramOid)));
            }
            stored.PrivateKey = PrivateKeyInfoFactory.CreatePrivateKeyInfo(generator.GenerateKeyPair().Private).GetEncoded();
        }
        _keys.Add(stored);
        Save();
        UpdateKeysInOpenedStorage(true);
        return KeyIdOf(PublicKeyInfo(stored));
    }

    private static StoredKey SelectedStoredKey() =>
        SelectedKey?.Key is { } key ? FindKey(key.Id) : throw new UapkiException("No key is selected.");

    /// <summary>A PKCS#10 request of the selected key, asking for signing or key-agreement usage.</summary>
    public static byte[] GetCsr(SignAlgo? signAlgo)
    {
        var key = SelectedStoredKey();
        int usage = key.KeyAgreement ? KeyUsage.KeyAgreement : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation;
        var extensions = new X509ExtensionsGenerator();
        extensions.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(usage));
        var attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
        return new Pkcs10CertificationRequest(Cms.Signer(PrivateKey(key), signAlgo is { } algo ? AlgorithmOf(algo).Name : null), new X509Name("CN=" + key.Label), PublicKeyInfo(key), attributes).GetEncoded();
    }

    public static void ChangePassword(string newPassword)
    {
        CheckWritable();
        if (newPassword.Length < PasswordMinLen || newPassword.Length > PasswordMaxLen)
            throw new UapkiException($"The password must be {PasswordMinLen} to {PasswordMaxLen} characters long.");
        _password = newPassword;
        Save();
    }

    private static List<(string Id, X509Certificate Cert)> StorageCerts()
    {
        if (OpenedKeyStorage == null)
            throw new UapkiException("No key storage is open.");
        return [.. _keys.SelectMany(k => k.Certs).Select(c => (IdOf(c), new X509CertificateParser().ReadCertificate(c)))];
    }

    /// <summary>Puts the certificate beside the key whose public key it carries.</summary>
    private static AddedCert AddStorageCert(X509Certificate cert, string id)
    {
        CheckWritable();
        var key = _keys.FirstOrDefault(k => SameKey(cert, PublicKeyInfo(k)))
            ?? throw new UapkiException("No key in the storage matches this certificate.");
        bool unique = key.Certs.All(c => IdOf(c) != id);
        if (unique)
        {
            key.Certs.Add(cert.GetEncoded());
            Save();
        }
        return new AddedCert { CertId = id, IsUnique = unique };
    }

    private static void RemoveStorageCert(string certId)
    {
        CheckWritable();
        if (_keys.Sum(k => k.Certs.RemoveAll(c => IdOf(c) == certId)) == 0)
            throw new UapkiException($"Certificate {certId} is not in the storage.");
        Save();
    }
}
