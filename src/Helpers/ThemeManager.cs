/*
 * Switches the Avalonia application between dark and light theme variants and, on Windows, makes
 * native window title bars follow the same choice through Win32 calls. Init registers a handler so
 * that each window opened afterwards gets a title bar matching the shared _dark flag. SetDarkTheme
 * updates that flag, the app-wide theme variant and every window that is already open. Because
 * both paths read the same flag, windows opened later follow the most recent choice.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Styling;

namespace UapkiClient.Helpers;

public static class ThemeManager
{
    /// <summary>
    /// Defaults to dark, so windows that open before any SetDarkTheme call get a dark title bar.
    /// </summary>
    private static bool _dark = true;

    public static void Init()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return;
        }

        // This class handler runs for every Window, subclasses included, when it opens, and it
        // reads _dark at that moment rather than at registration.
        Window.WindowOpenedEvent.AddClassHandler<Window>(static (w, _) => { SetDarkTitleBar(w, _dark); });
    }

    public static void SetDarkTheme(bool dark)
    {
        // The flag is stored before the null check, so a call made before the Application exists
        // still sets the title bar of windows opened later.
        _dark = dark;
        Application? app = Application.Current;
        if (app is null)
        {
            return;
        }

        app.RequestedThemeVariant = dark ? ThemeVariant.Dark : ThemeVariant.Light;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            UpdateAllWindowsTitleBar(dark);
        }
    }

    private static void UpdateAllWindowsTitleBar(bool dark)
    {
        // Only a classic desktop lifetime exposes a window list, so under any other lifetime the
        // open title bars are left unchanged.
        if (Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        if (desktop.MainWindow is not null)
        {
            SetDarkTitleBar(desktop.MainWindow, dark);
        }

        foreach (Window w in desktop.Windows)
        {
            SetDarkTitleBar(w, dark);
        }
    }

    private static void SetDarkTitleBar(Window window, bool dark)
    {
        try
        {
            nint handle = window.TryGetPlatformHandle()?.Handle ?? nint.Zero;
            // A window with no platform handle yields zero and is skipped.
            if (handle == nint.Zero)
            {
                return;
            }

            int val = dark ? 1 : 0;
            // The return codes of all these native calls are discarded, and any exception is
            // swallowed by the empty catch.
            _ = DwmSetWindowAttribute(handle, 20, ref val, sizeof(int));
            nint none = nint.Zero;
            _ = SendMessage(handle, 0x86, dark ? 0 : 1, none);
            _ = SendMessage(handle, 0x86, dark ? 1 : 0, none);
            _ = SendMessage(handle, 0x85, 1, none);
        }
        catch
        {
        }
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint SendMessage(nint hwnd, int message, nint wParam, nint lParam);
}
