/*
 * Loads and saves the configuration objects shared across the program (app settings, user settings
 * and the Uapki library config) and derives server lists, trusted sites and a proxy from them.
 * Load reads app.json and user.json from their directories and uapki.json from the working
 * directory. It then overwrites the library's cache, offline, CRL and proxy settings with values
 * from the user settings, so it must run before the library config or Proxy is used. Each load
 * step has its own catch, so a failing step keeps the earlier results and the defaults. User
 * changes are persisted through SaveUserConfig.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using UapkiNet;

namespace UapkiClient.Helpers
{
    internal static class ConfigHelper
    {
        public static AppConfig AppConfig { get; set; } = new();
        public static UserConfig UserConfig { get; set; } = new();
        public static Uapki.Config UapkiConfig { get; set; } = new();

        /// <summary>
        /// Merges the fixed servers with the user's newline-separated list, trimming entries and
        /// dropping blanks and duplicates. For example, app [a] and user "a\n b\n\n" give [a, b].
        /// </summary>
        internal static List<string> CmpServers =>
            [.. Enumerable.Concat(AppConfig.CmpServers, UserConfig.CmpServers.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Distinct()];

        /// <summary>
        /// Recomputed on every access from the newline-separated user setting.
        /// </summary>
        internal static List<string> TrustedSites =>
            [.. UserConfig.TrustedSites.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct()];

        internal static void AddTrustedSite(string site)
        {
            if (!TrustedSites.Contains(site))
            { // Don't add twice
                // Joining with '\n' appends the site as a new line. An empty setting produces a
                // leading blank line, which TrustedSites drops.
                UserConfig.TrustedSites = string.Join('\n', UserConfig.TrustedSites, site);
                SaveUserConfig();
            }
        }

        private static List<string> LoadTrustedCerts(string directory)
        {
            // Each .cer and .crt file directly in the directory is read whole and returned as
            // base64 text. A missing directory throws, which ends the library-config step in Load.
            return [.. new[] { "*.cer", "*.crt" }
                .SelectMany(ext => Directory.GetFiles(directory, ext, SearchOption.TopDirectoryOnly))
                .Select(path => Convert.ToBase64String(File.ReadAllBytes(path)))];
        }

        internal static void Load()
        {
            try
            {
                var configPath = Path.Combine(SystemHelper.AppConfigDirectory, "app.json");
                if (File.Exists(configPath))
                {
                    // If the JSON deserializes to null, defaults are used instead.
                    AppConfig = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(configPath), JsonHelper.jsonCtx.AppConfig) ?? new();
                }
            }
            catch { }

            try
            {
                var configPath = Path.Combine(SystemHelper.UserConfigDirectory, "user.json");
                if (File.Exists(configPath))
                {
                    var text = File.ReadAllText(configPath);
                    UserConfig = JsonSerializer.Deserialize<UserConfig>(text, JsonHelper.jsonCtx.UserConfig) ?? new();
                }
                // An unknown or missing theme falls back to the OS theme before the interface
                // settings are applied.
                if (UserConfig.Theme != "light" && UserConfig.Theme != "dark") UserConfig.Theme = SystemHelper.OsTheme();
                ApplyInterfaceSettings();
            }
            catch { }

            try
            {
                // uapki.json is read relative to the working directory, when it is there.
                if (File.Exists("uapki.json"))
                {
                    UapkiConfig = JsonSerializer.Deserialize<Uapki.Config>(File.ReadAllText("uapki.json"), JsonHelper.jsonCtx.Config) ?? new();
                }

                // The cache settings are replaced rather than merged, so any cache values from
                // uapki.json are discarded.
                UapkiConfig.CertCache = new()
                {
                    TrustedCerts = LoadTrustedCerts(Path.Combine(SystemHelper.AppConfigDirectory, "trusted")),
                    Path = UserConfig.CertsCacheDir,
                };
                UapkiConfig.CrlCache = new()
                {
                    Path = UserConfig.CrlsCacheDir,
                    UseDeltaCrl = UserConfig.UseDeltaCrl,
                };
                // The library's offline and CRL-only validation flags follow the user settings.
                UapkiConfig.Offline = UserConfig.Offline;
                UapkiConfig.ValidationByCrl = UserConfig.ValidateByCrlOnly;
                if (UserConfig.UseProxy)
                {
                    // Credentials take the form user:password, or are empty when no user is set.
                    // Proxy below splits them back apart.
                    UapkiConfig.Proxy = new()
                    {
                        Url = UserConfig.ProxyUrl,
                        Credentials = UserConfig.ProxyUser.Length > 0 ? (UserConfig.ProxyUser + ":" + UserConfig.ProxyPassword) : string.Empty
                    };
                }

                // Ensure cache directories
                char lastCertsChar = UapkiConfig.CertCache.Path[^1];
                // Appending a separator lets callers build file paths by plain concatenation. An
                // empty cache path makes [^1] throw, which ends this step in the catch.
                if (lastCertsChar != Path.DirectorySeparatorChar && lastCertsChar != Path.AltDirectorySeparatorChar)
                {
                    UapkiConfig.CertCache.Path += Path.DirectorySeparatorChar;
                }
                char lastCrlsChar = UapkiConfig.CrlCache.Path[^1];
                if (lastCrlsChar != Path.DirectorySeparatorChar && lastCrlsChar != Path.AltDirectorySeparatorChar)
                {
                    UapkiConfig.CrlCache.Path += Path.DirectorySeparatorChar;
                }
                // Both cache directories are created here so that later cache writes find them in
                // place.
                if (!Directory.Exists(UapkiConfig.CertCache.Path)) Directory.CreateDirectory(UapkiConfig.CertCache.Path);
                if (!Directory.Exists(UapkiConfig.CrlCache.Path)) Directory.CreateDirectory(UapkiConfig.CrlCache.Path);

            }
            catch { }
        }

        public static void ApplyInterfaceSettings()
        {
            try
            {
                ThemeManager.SetDarkTheme(UserConfig.Theme == "dark");

                // Handle language change
                var culture = CultureInfo.GetCultureInfo(UserConfig.Language);
                // Only the process-wide defaults are set here. An unknown Language name throws,
                // leaving the earlier culture unchanged while the theme is already applied.
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch { }
        }

        public static void SaveUserConfig()
        {
            try
            {
                // The directory is created first so that the first save can succeed. Write errors
                // are silently ignored.
                Directory.CreateDirectory(SystemHelper.UserConfigDirectory);
                File.WriteAllText(Path.Combine(SystemHelper.UserConfigDirectory, "user.json"),
                    // NOTE: When trimming is enabled, source gen context must be given explicitly
                    JsonSerializer.Serialize(UserConfig, JsonHelper.jsonCtx.UserConfig));
            }
            catch { }
        }

        // Used for search certs and CRL cache refresh as thread-safe proxy object
        internal static WebProxy? Proxy
        {
            get
            {
                // Returns no proxy when the user has turned it off or the library config has no
                // URL.
                if (!UserConfig.UseProxy || UapkiConfig?.Proxy?.Url == null)
                {
                    return null;
                }
                if (UapkiConfig.Proxy.Credentials != null && UapkiConfig.Proxy.Credentials != ":") // static Config: "Credentials": ":"
                {
                    // Splitting with a limit of 2 keeps any ':' inside the password; for example,
                    // "bob:p:w" gives user bob and password p:w.
                    var cred = UapkiConfig.Proxy?.Credentials.Split(':', 2, StringSplitOptions.None);
                    if (cred != null && cred.Length == 2)
                    {
                        return new(UapkiConfig.Proxy?.Url)
                        {
                            Credentials = new NetworkCredential(cred[0], cred[1])
                        };
                    }
                    // else error in credentials sytax
                }
                // Empty credentials, or a string without ':', fall back to the current user's
                // default credentials.
                return new(UapkiConfig.Proxy?.Url)
                {
                    UseDefaultCredentials = true
                };
            }
        }
    }
}
