using System;
using static UapkiNet.Uapki;

namespace UapkiNet;

public static class Extensions
{
    /// <summary>The text shown for a library enum value.</summary>
    public static string DisplayName(this Enum value) => value switch
    {
        KeyAlgo.Dstu4145 => "DSTU 4145",
        KeyAlgo.Ecdsa => "ECDSA",
        KeyAlgo.Rsa => "RSA",
        KeyParam p when p <= KeyParam.DSTU4145_M571 => p.ToString()[9..] + " (PB)",
        KeyParam p when p <= KeyParam.ECDSA_P521 => "P-" + p.ToString()[7..],
        KeyParam p => p.ToString()[4..] + " bits",
        SignAlgo.Dstu4145 or SignAlgo.DSTU4145WithGOST34311 => "DSTU 4145 with GOST 34.311",
        SignAlgo a => a.ToString().Replace("With", " with ").Replace("SHA", "SHA-"),
        SignatureFormat f => f.ToString().Replace('_', '-'),
        _ => value.ToString(),
    };

    public static string Oid(this KeyAlgo algo) => algo switch
    {
        KeyAlgo.Dstu4145 => "1.2.804.2.1.1.1.1.3.1.1",
        KeyAlgo.Ecdsa => "1.2.840.10045.2.1",
        _ => "1.2.840.113549.1.1.1",
    };

    /// <summary>The curve OID; RSA has none, so its key length in bits stands there.</summary>
    public static string Oid(this KeyParameter parameter) => parameter switch
    {
        <= KeyParameter.DstuM431PB => "1.2.804.2.1.1.1.1.3.1.1.2." + (5 + (int)parameter),
        KeyParameter.P256 => "1.2.840.10045.3.1.7",
        KeyParameter.P384 => "1.3.132.0.34",
        KeyParameter.P521 => "1.3.132.0.35",
        _ => parameter.ToString()[3..],
    };
}
