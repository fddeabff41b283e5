using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.X509;
using System.Net.Http;
using System.Net.Http.Headers;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace UapkiNet;

/// <summary>The clients of a CA's online services: OCSP (RFC 6960) and CMP certificate search.</summary>
public static partial class Uapki
{
    private static CertStatus CheckByOcsp(X509Certificate cert, X509Certificate issuer)
    {
        if (_config.Offline)
            throw new UapkiException("OCSP cannot be asked while working offline.");
        string url = CertParser.OcspUris(cert).FirstOrDefault() ?? throw new UapkiException("The certificate names no OCSP responder.");
        var id = new CertificateID(CertificateID.DigestSha1, issuer, cert.SerialNumber);
        var generator = new OcspReqGenerator();
        generator.AddRequest(id);
        byte[] answer;
        try
        {
            answer = PostAsync(url, generator.Generate().GetEncoded(), "application/ocsp-request").GetAwaiter().GetResult();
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
        bool signatureValid = Cms.RawVerify(responderKey, new AlgorithmIdentifier(new DerObjectIdentifier(basic.SignatureAlgOid)),
            basic.GetTbsResponseData(), basic.GetSignature());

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

    /// <summary>The CMP general message (RFC 4210) asking CA servers for certificates by key id.</summary>
    public static readonly DerObjectIdentifier CertSearchOid = new("1.3.6.1.4.1.99999.1.1");

    private static async Task<byte[]> PostAsync(string url, byte[] body, string contentType)
    {
        var content = new ByteArrayContent(body);
        content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        using var response = await _http.PostAsync(url, content).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
    }

    /// <summary>Asks each server for the certificates of these key ids; a bundle of all found, or null.</summary>
    public static async Task<byte[]?> Cmp(List<string> servers, List<string> keyIds)
    {
        var ids = new DerSequence(keyIds.Select(k => (Asn1Encodable)new DerOctetString(Convert.FromHexString(k))).ToArray());
        var request = new PkiMessage(new PkiHeader(PkiHeader.CMP_2000, new GeneralName(new X509Name("CN=UapkiNet")), new GeneralName(new X509Name("CN=CA"))),
            new PkiBody(PkiBody.TYPE_GEN_MSG, new GenMsgContent(new InfoTypeAndValue(CertSearchOid, ids)))).GetEncoded();
        var found = new List<X509Certificate>();
        foreach (string server in servers)
        {
            try
            {
                var answer = PkiMessage.GetInstance(await PostAsync(server, request, "application/pkixcmp"));
                var itav = GenRepContent.GetInstance(answer.Body.Content).ToInfoTypeAndValueArray().FirstOrDefault(i => i.InfoType.Equals(CertSearchOid));
                if (itav?.InfoValue is Asn1OctetString bundle)
                    found.AddRange(new X509CertificateParser().ReadCertificates(bundle.GetOctets()));
            }
            catch (Exception) { }
        }
        if (found.Count == 0)
            return null;
        var generator = new Org.BouncyCastle.Cms.CmsSignedDataGenerator();
        generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(found));
        return generator.Generate(new Org.BouncyCastle.Cms.CmsProcessableByteArray([])).GetEncoded();
    }
}
