/*
 * Fetches a JSON update description from the configured URL through the configured proxy. If its
 * version is newer than that of the running assembly, the description is kept in the static
 * UpdateInfo field. ShowUpdatePrompt later reads that field, clears it and asks the user whether
 * to open the download page in a browser. The check therefore has to finish before the prompt, and
 * the two methods share the field without any locking.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia.Controls;

namespace UapkiClient.Helpers;

internal class UpdateInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("description")]
    public string Description { get; set; } = "";

    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("critical")]
    public bool Critical { get; set; }
}

internal static class UpdateChecker
{
    public static UpdateInfo? UpdateInfo;

    public static async Task CheckForUpdatesAsync()
    {
        // These settings return before UpdateInfo is reset, so a result found by an earlier check
        // stays in place.
        if (ConfigHelper.UserConfig.SkipUpdates || ConfigHelper.UserConfig.Offline)
        {
            return;
        }

        try
        {
            // The field is reset first, so a failed request, unusable data or a version that is
            // not newer leaves no stale prompt.
            UpdateInfo = null;

            string? updateUrl = ConfigHelper.AppConfig.UpdateInfo;
            if (string.IsNullOrWhiteSpace(updateUrl))
            {
                return;
            }

            using var clientHandler = new HttpClientHandler
            {
                Proxy = ConfigHelper.Proxy
            };
            using var client = new HttpClient(clientHandler);
            client.Timeout = TimeSpan.FromSeconds(10);

            await using Stream stream = await client.GetStreamAsync(updateUrl);
            UpdateInfo? upd = await JsonSerializer.DeserializeAsync(stream, JsonHelper.jsonCtx.UpdateInfo);
            if (upd is null || string.IsNullOrWhiteSpace(upd.Version))
            {
                return;
            }

            Version current = GetCurrentVersion();
            if (ParseVersion(upd.Version) <= current)
            {
                return;
            }

            UpdateInfo = upd;
        }
        catch
        {
        }
    }

    private static Version GetCurrentVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
    }

    private static Version ParseVersion(string s)
    {
        try
        {
            return new Version(s);
        }
        catch
        {
            return new Version(0, 0, 0, 0);
        }
    }

    internal static async Task ShowUpdatePrompt(Window? owner = null)
    {
        if (UpdateInfo is null)
        {
            return;
        }

        string tag = UpdateInfo.Critical ? $" ({Resources.Update_Critical})" : "";
        string title = $"{Resources.Update_Available}{tag}";
        string message = $"{Resources.Update_NewVersion}: {UpdateInfo.Version}\n\n{UpdateInfo.Description}\n\n{Resources.Update_OpenDownloadPage}";
        string url = UpdateInfo.Url;
        // The field is cleared before the dialog is awaited, so a second call made while the
        // dialog is open returns at once.
        UpdateInfo = null;
        bool r = await Dialogs.ShowWindowMessageBoxYesNo(owner, title, message);
        if (r)
        {
            SystemHelper.OpenBrowser(url);
        }
    }
}
