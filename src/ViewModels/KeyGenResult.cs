/*
 * Carries the outcome of key generation as plain internal fields: flags for whether the sign and
 * kep keys were generated, and for each key its id, algorithm, optional parameter and Csr byte
 * array; the arrays start as null despite their non-nullable type.
 */
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class KeyGenResult
    {
        internal bool genSignKey = false;
        internal bool genKepKey = false;
        internal string signKeyId = "";
        internal KeyAlgo signKeyAlgo;
        internal string kepKeyId = "";
        internal KeyAlgo kepKeyAlgo;
        internal KeyParameter? signKeyParameter = null;
        internal KeyParameter? kepKeyParameter = null;
        internal byte[] signKeyCsr = null!;
        internal byte[] kepKeyCsr = null!;
    }
}
