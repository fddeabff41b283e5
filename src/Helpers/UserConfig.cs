/*
 * Holds per-user settings that map to JSON under the property names given in the attributes.
 * Properties missing from the JSON keep the defaults set by the initializers. UpdateChecker reads
 * Offline and SkipUpdates to decide whether to check for updates.
 */
using System.IO;
using System.Text.Json.Serialization;

namespace UapkiClient.Helpers;

internal class UserConfig
{
    [JsonPropertyName("offline")]
    public bool Offline { get; set; } = false;

    [JsonPropertyName("validateByCrlOnly")]
    public bool ValidateByCrlOnly { get; set; } = false;

    [JsonPropertyName("skipCertValidationBeforeSign")]
    public bool SkipCertValidationBeforeSign { get; set; } = false;

    [JsonPropertyName("skipUpdates")]
    public bool SkipUpdates { get; set; } = false;
    /// <summary>
    /// Unlike the other flags, delta CRL use and certificate search by CMP both default to on.
    /// </summary>
    [JsonPropertyName("useDeltaCrl")]
    public bool UseDeltaCrl { get; set; } = true;
    [JsonPropertyName("searchCertsByCmp")]
    public bool SearchCertsByCmp { get; set; } = true;
    [JsonPropertyName("trustedSites")]
    public string TrustedSites { get; set; } = string.Empty;
    [JsonPropertyName("cmpServers")]
    public string CmpServers { get; set; } = string.Empty;
    /// <summary>
    /// The default cache folders are derived from SystemHelper.UserCacheDirectory each time an
    /// instance is constructed, each under a fixed subfolder name.
    /// </summary>
    [JsonPropertyName("certsCacheDir")]
    public string CertsCacheDir { get; set; } = Path.Combine(SystemHelper.UserCacheDirectory, "certs");
    [JsonPropertyName("crlsCacheDir")]
    public string CrlsCacheDir { get; set; } = Path.Combine(SystemHelper.UserCacheDirectory, "crls");
    /// <summary>
    /// The proxy address and credentials are kept separately from this switch and stay empty unless
    /// they are set.
    /// </summary>
    [JsonPropertyName("useProxy")]
    public bool UseProxy { get; set; } = false;
    [JsonPropertyName("proxyUrl")]
    public string ProxyUrl { get; set; } = string.Empty;
    [JsonPropertyName("proxyUser")]
    public string ProxyUser { get; set; } = string.Empty;
    [JsonPropertyName("proxyPassword")]
    public string ProxyPassword { get; set; } = string.Empty;

    // UI
    [JsonPropertyName("language")]
    public string Language { get; set; } = SystemHelper.OsLanguage();
    /// <summary>
    /// Language and Theme default to the operating system's values at construction, so settings
    /// that lack them follow the OS.
    /// </summary>
    [JsonPropertyName("theme")]
    public string Theme { get; set; } = SystemHelper.OsTheme();
}
