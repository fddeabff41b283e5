/*
 * Refreshes the CA certificate bundle and imports certificates found through CMP servers, using
 * the shared settings in ConfigHelper and importing through Uapki.ImportCertBundle. The bundle
 * refresh stores the server's ETag in a tag file under the certificate cache, so an unchanged
 * bundle is skipped after a HEAD request. Any failure in that refresh is swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UapkiNet;

namespace UapkiClient.Helpers
{
    internal static class CertSearchHelper
    {
        internal static async Task UpdateCaCertsAsync()
        {
            // Runs only when online, with a certificate cache path and a non-empty bundle address;
            // otherwise it returns without doing anything.
            if (!ConfigHelper.UserConfig.Offline && ConfigHelper.UapkiConfig.CertCache?.Path != null && ConfigHelper.AppConfig.CaCerts.Length > 0)
            {
                try
                {
                    // ConfigHelper.Load makes the cache path end with a separator, so plain
                    // concatenation gives a p7b.cache subdirectory path that also ends with a
                    // separator.
                    string certsCachePath = ConfigHelper.UapkiConfig.CertCache.Path + "p7b.cache" + Path.DirectorySeparatorChar;

                    using HttpClientHandler httpCliHandler = new();
                    httpCliHandler.Proxy = ConfigHelper.Proxy;
                    using HttpClient httpCli = new(httpCliHandler);

                    if (File.Exists(certsCachePath + "CACertificates.p7b.tag"))
                    {
                        using HttpRequestMessage reqHead = new(HttpMethod.Head, ConfigHelper.AppConfig.CaCerts);
                        using HttpResponseMessage resp = await httpCli.SendAsync(reqHead);
                        resp.EnsureSuccessStatusCode();
                        var etag = resp.Headers.ETag;
                        // A stored tag that matches means the bundle is unchanged, so the download
                        // is skipped. A missing ETag falls through to a full download.
                        if (etag != null && File.ReadAllText(certsCachePath + "CACertificates.p7b.tag") == etag.Tag)
                        {
                            return;
                        }
                    }

                    using HttpRequestMessage reqGet = new(HttpMethod.Get, ConfigHelper.AppConfig.CaCerts);
                    HttpResponseMessage? resp2 = await httpCli.SendAsync(reqGet).ConfigureAwait(false);
                    try
                    {
                        resp2.EnsureSuccessStatusCode();
                        byte[] data = await resp2.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        // The import count is discarded. The tag is written only after the import,
                        // so if anything before it throws, the next run downloads again.
                        _ = Uapki.ImportCertBundle(data);
                        var etag = resp2.Headers.ETag;
                        if (etag != null)
                        {
                            _ = Directory.CreateDirectory(certsCachePath);
                            File.WriteAllText(certsCachePath + "CACertificates.p7b.tag", etag.Tag);
                        }
                    }
                    finally
                    {
                        resp2.Dispose();
                    }
                }
                catch { }
            }
        }

        internal static async Task<int> SearchAndImport(List<string> keyIds)
        {
            // Returns 0 without any request when offline, when CMP search is turned off, or when
            // the merged server list is empty.
            if (ConfigHelper.UserConfig.Offline || !ConfigHelper.UserConfig.SearchCertsByCmp) return 0;
            var cmpServers = ConfigHelper.CmpServers;
            if (cmpServers.Count <= 0) return 0;

            byte[]? issueBundle = await Uapki.Cmp(cmpServers, keyIds);
            if (issueBundle != null)
            {
                // The result is the number that ImportCertBundle reports. A null bundle from the
                // CMP query gives 0.
                return Uapki.ImportCertBundle(issueBundle);
            }
            return 0;
        }
    }
}
