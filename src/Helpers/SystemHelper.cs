/*
 * Resolves the program, settings and cache folders and the system's theme and language, and hands
 * paths to the shell.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Platform;

namespace UapkiClient.Helpers;

internal static class SystemHelper
{
    /// <summary>The program's own folder: app.json, trusted/ and the README lie beside it.</summary>
    internal static string AppConfigDirectory => AppContext.BaseDirectory;

    /// <summary>
    /// DoNotVerify returns the path even when the folder does not exist yet.
    /// </summary>
    internal static string UserConfigDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ralnoza");

    /// <summary>
    /// On Windows this is the local application data folder. Elsewhere it is XDG_CACHE_HOME when
    /// that is set and not empty, else ~/.cache. Each gets the program's own subfolder.
    /// </summary>
    internal static string UserCacheDirectory => Path.Combine(
        OperatingSystem.IsWindows()
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify)
            : Environment.GetEnvironmentVariable("XDG_CACHE_HOME") is { Length: > 0 } xdgCache
                ? xdgCache
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache"),
        "ralnoza");

    /// <summary>
    /// Gives "light" when there is no running application or no platform settings, as well as for a
    /// light system theme.
    /// </summary>
    internal static string OsTheme() =>
        Application.Current?.PlatformSettings?.GetColorValues().ThemeVariant == PlatformThemeVariant.Dark ? "dark" : "light";

    /// <summary>
    /// Any UI language other than Ukrainian falls back to "en".
    /// </summary>
    internal static string OsLanguage() =>
        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "uk" ? "uk" : "en";

    /// <summary>Hands the address or file to the system's default handler.</summary>
    internal static void OpenBrowser(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
