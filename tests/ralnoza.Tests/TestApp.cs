using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using UapkiClient;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(ralnoza.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralnoza.Tests;

/// <summary>Starts the program's own App headless, with its config and cache folders in a temporary home.</summary>
public static class TestApp
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "ralnoza-tests-" + Environment.ProcessId);

    public static string UserJson => Path.Combine(Home, "config", "ralnoza", "user.json");

    /// <summary>The desktop lifetime each test's App starts with; it is never run, so its windows stay headless.</summary>
    public static ClassicDesktopStyleApplicationLifetime Lifetime = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(Home, "cache"));
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .AfterPlatformServicesSetup(b =>
                // What SetupWithLifetime does; the headless session sets up each test's App itself.
                typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(b, Lifetime = new()));
    }

    public static void WriteUserJson(string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UserJson)!);
        File.WriteAllText(UserJson, json);
    }

    /// <summary>The button whose content, or text inside it, is this caption.</summary>
    public static Button Button(Window window, string caption) =>
        window.GetVisualDescendants().OfType<Button>()
            .First(b => Equals(b.Content, caption) || (b.Content as TextBlock)?.Text == caption);

    public static void Click(Button button)
    {
        button.Command!.Execute(button.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    public static T Owned<T>(Window owner) where T : Window
    {
        Dispatcher.UIThread.RunJobs();
        return owner.OwnedWindows.OfType<T>().Last();
    }
}
