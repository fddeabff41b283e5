using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace UapkiNet;

/// <summary>The OCSP client (RFC 6960) of the certificate check.</summary>
public static partial class Uapki
{
    internal static bool VerifySignature(string algOid, byte[] tbs, byte[] signature, AsymmetricKeyParameter key, Func<bool> otherAlgorithm)
    {
        try
        {
            return algOid == Dstu4145.AlgorithmOid.Id
                ? key is ECPublicKeyParameters ec && Dstu4145.Verify(ec, tbs, signature)
                : otherAlgorithm();
        }
        catch (Exception) { return false; }
    }

    private static CertStatus CheckByOcsp(X509Certificate cert, X509Certificate issuer)
    {
        if (_config.Offline)
            throw new UapkiException("OCSP cannot be asked while working offline.");
        string url = CertParser.OcspUris(cert).FirstOrDefault() ?? throw new UapkiException("The certificate names no OCSP responder.");
        var id = new CertificateID(CertificateID.DigestSha1, issuer, cert.SerialNumber);
        var generator = new OcspReqGenerator();
        generator.AddRequest(id);
        var content = new ByteArrayContent(generator.Generate().GetEncoded());
        content.Headers.ContentType = new MediaTypeHeaderValue("application/ocsp-request");
        byte[] answer;
        try
        {
            using var response = _http.PostAsync(url, content).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            answer = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            throw new UapkiException($"The OCSP responder {url} is not reachable: {e.Message}", e);
        }
        var ocsp = new OcspResp(answer);
        if (ocsp.Status != OcspRespStatus.Successful || ocsp.GetResponseObject() is not BasicOcspResp basic)
            throw new UapkiException($"The OCSP responder {url} refused the request (status {ocsp.Status}).");

        // The responder signs with the issuer's key, or with its own certificate that the issuer signed.
        var issuerKey = Dstu4145.PublicKey(issuer.SubjectPublicKeyInfo);
        var responder = basic.GetCerts().FirstOrDefault(c => IsSignedBy(c, issuerKey));
        var responderKey = responder != null ? Dstu4145.PublicKey(responder.SubjectPublicKeyInfo) : issuerKey;
        bool signatureValid = VerifySignature(basic.SignatureAlgOid, basic.GetTbsResponseData(), basic.GetSignature(), responderKey,
            () => basic.Verify(responderKey));

        var single = basic.Responses.FirstOrDefault(r => r.GetCertID().SerialNumber.Equals(cert.SerialNumber))
            ?? throw new UapkiException("The OCSP answer does not speak of this certificate.");
        var status = new CertStatus { Status = CertStatusCode.Good, SignatureValid = signatureValid };
        switch (single.GetCertStatus())
        {
            case RevokedStatus revoked:
                status.Status = CertStatusCode.Revoked;
                status.RevocationTime = revoked.RevocationTime.ToUniversalTime();
                status.RevocationReason = CertParser.ReasonName(revoked.HasRevocationReason ? revoked.RevocationReason : 0);
                break;
            case UnknownStatus:
                throw new UapkiException("The OCSP responder does not know this certificate.");
        }
        return status;
    }
}
