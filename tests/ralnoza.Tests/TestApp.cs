using System;
using System.Collections.Generic;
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
using Views = UapkiClient.Views;
using ViewModels = UapkiClient.ViewModels;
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

    /// <summary>Only an explicit shutdown ends the tests' lifetimes: closing a test's last window does not.</summary>
    private static ClassicDesktopStyleApplicationLifetime NewLifetime()
    {
        Lifetime.Dispose();
        return new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(Home, "cache"));
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .AfterPlatformServicesSetup(b =>
                // What SetupWithLifetime does; the headless session sets up each test's App itself.
                typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(b, Lifetime = NewLifetime()));
    }

    public static void WriteUserJson(string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UserJson)!);
        File.WriteAllText(UserJson, json);
    }

    /// <summary>
    /// Starts the program as a user would, with fresh certificate and CRL caches, offline unless
    /// asked otherwise; returns its main window, shown.
    /// </summary>
    public static Window StartProgram(bool offline = true, string extra = "")
    {
        string caches = Directory.CreateDirectory(Path.Combine(Home, "caches", Guid.NewGuid().ToString("N"))).FullName;
        WriteUserJson($$"""{"language":"en","theme":"light","offline":{{(offline ? "true" : "false")}},"certsCacheDir":"{{caches}}/certs","crlsCacheDir":"{{caches}}/crls"{{extra}}}""");
        return Restart();
    }

    /// <summary>The program's start once more, in place of the main window it had.</summary>
    public static Window Restart()
    {
        Lifetime.MainWindow?.Close();
        Application.Current!.OnFrameworkInitializationCompleted();
        var main = Lifetime.MainWindow!;
        main.Show();
        return main;
    }

    /// <summary>A fresh folder for the software token's key files, handed to the library as the program's setting.</summary>
    public static string UseTokenFolder()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Home, "tokens", Guid.NewGuid().ToString("N"))).FullName;
        UapkiClient.Helpers.ConfigHelper.UapkiConfig.TokenDir = dir;
        UapkiNet.Uapki.Init(UapkiClient.Helpers.ConfigHelper.UapkiConfig);
        return dir;
    }

    /// <summary>Answers the storage dialog a main-window button opened: its one token and the password, then OK.</summary>
    public static Views.OpenStorageWindow OpenToken(Window main, string password = "secret-1")
    {
        var dialog = Owned<Views.OpenStorageWindow>(main);
        var vm = (ViewModels.OpenStorageViewModel)dialog.DataContext!;
        vm.SelectedStorage = vm.Storages.Single();
        vm.Password = password;
        Click(Button(dialog, Resources.Btn_OK));
        return dialog;
    }

    /// <summary>Runs the UI's jobs until the window of this type is open, for work done off the UI thread.</summary>
    public static T WaitFor<T>(Window owner) where T : Window
    {
        Until(() => owner.OwnedWindows.OfType<T>().Any(w => w.IsVisible));
        return owner.OwnedWindows.OfType<T>().Last(w => w.IsVisible);
    }

    public static void Until(Func<bool> done, int milliseconds = 12000)
    {
        for (int i = 0; i < milliseconds / 20 && !done(); i++)
        {
            System.Threading.Thread.Sleep(20);
            Dispatcher.UIThread.RunJobs();
        }
    }

    /// <summary>Writes the data to a file in a fresh folder, as a user's file to import.</summary>
    public static string SaveFile(string name, byte[] data)
    {
        string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Home, "files", Guid.NewGuid().ToString("N"))).FullName, name);
        File.WriteAllBytes(path, data);
        return path;
    }

    /// <summary>Drops files on a window the way its drop handler hands them to the view model.</summary>
    public static void Drop(Window window, params string[] paths)
    {
        var files = paths.Select(p => window.StorageProvider.TryGetFileFromPathAsync(new Uri(p)).GetAwaiter().GetResult()!).ToList();
        var target = window.FindControl<ContentControl>("DragDropContent")!;
        target.Content = files;
        target.Content = null;
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Windows opened since the last call, owned or not (message boxes without an owner).</summary>
    public static List<Window> Opened { get; } = [];

    /// <summary>app.json beside the program and uapki.json in the working folder.</summary>
    public static void WriteAppJson(string caCerts = "", string updateInfo = "", string cmp = "")
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "app.json"),
            $$"""{"CaCerts":"{{caCerts}}","UpdateInfo":"{{updateInfo}}","CmpServers":[{{(cmp.Length > 0 ? $"\"{cmp}\"" : "")}}]}""");
        File.WriteAllText("uapki.json", "{}");
    }

    static TestApp()
    {
        // No test reaches past this machine: the program's online addresses point nowhere unless a test starts the stand-in CA.
        WriteAppJson();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => Opened.Add(w));
    }

    public static string Text(Window window) =>
        string.Join("\n", window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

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
