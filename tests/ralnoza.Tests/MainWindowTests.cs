/*
 * Checks the main window and the settings behind it. It covers the language and theme that
 * user.json sets at start, saving versus cancelling in the settings window, how bad or partial
 * settings files are handled, and the About, Help and message box windows. Each test writes its
 * own user.json before restarting or reloading, so none depends on settings left by another test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Avalonia.VisualTree;
using UapkiClient;
using UapkiClient.Helpers;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;
using Xunit;
using static ralnoza.Tests.TestApp;

namespace ralnoza.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void Start_opens_the_main_window_in_the_language_and_theme_of_user_json()
    {
        WriteUserJson("""{"language":"uk","theme":"dark"}""");
        // The program's start makes its main window with its view model.
        var window = Assert.IsType<MainWindow>(Restart());
        Assert.IsType<MainWindowViewModel>(window.DataContext);

        Assert.Equal(ThemeVariant.Dark, window.ActualThemeVariant);
        Assert.Equal("avares://ralnoza/Assets/banner_dark.svg", window.GetVisualDescendants().OfType<Avalonia.Svg.Skia.Svg>().First().Path);
        var buttons = window.GetVisualDescendants().OfType<Button>().ToList();
        // The main window is expected to have exactly fifteen buttons.
        Assert.Equal(15, buttons.Count);
        // The first button whose content is a TextBlock must carry the Ukrainian caption, proving
        // the language from user.json took effect.
        Assert.Equal("Підписати файли", ((TextBlock)buttons.First(b => b.Content is TextBlock).Content!).Text);
        window.Close();
    }

    [AvaloniaFact]
    public void Settings_save_writes_user_json_and_later_windows_follow_it_while_cancel_writes_nothing()
    {
        WriteUserJson("""{"language":"en","theme":"light"}""");
        var main = Restart();

        Click(Button(main, Resources.Main_Settings));
        var cancelled = Owned<ParametersWindow>(main);
        ((ParametersViewModel)cancelled.DataContext!).Offline = true;
        Click(Button(cancelled, Resources.Btn_Close));
        Assert.Equal("""{"language":"en","theme":"light"}""", File.ReadAllText(UserJson));
        Assert.False(ConfigHelper.UserConfig.Offline);

        Click(Button(main, Resources.Main_Settings));
        var window = Owned<ParametersWindow>(main);
        var vm = (ParametersViewModel)window.DataContext!;
        vm.SelectedLanguage = Resources.Params_LangDisplayUk;
        vm.SelectedTheme = Resources.Params_ThemeDisplayDark;
        vm.Offline = true;
        vm.CmpServers = "http://127.0.0.1:1/cmp";
        // The trailing slash is kept, and the library's certificate cache path must match it
        // exactly.
        vm.CertsCacheDir = Path.Combine(Home, "certs2") + "/";
        Click(Button(window, Resources.Params_Save));

        Assert.False(window.IsVisible);
        var saved = JsonSerializer.Deserialize(File.ReadAllText(UserJson), JsonHelper.jsonCtx.UserConfig)!;
        Assert.Equal(("uk", "dark", true, "http://127.0.0.1:1/cmp"), (saved.Language, saved.Theme, saved.Offline, saved.CmpServers));
        // The library gets the saved settings at once.
        Assert.True(ConfigHelper.UapkiConfig.Offline);
        Assert.Equal(Path.Combine(Home, "certs2") + "/", ConfigHelper.UapkiConfig.CertCache!.Path);

        Click(Button(main, "About"));
        var about = Owned<AboutWindow>(main);
        // A window opened after saving shows the saved language and theme.
        Assert.Equal("Закрити", Button(about, "Закрити").Content);
        Assert.Equal(ThemeVariant.Dark, about.ActualThemeVariant);
        about.Close();
        main.Close();
    }

    [AvaloniaFact]
    public void Config_rules_fall_back_on_bad_values_and_merge_cmp_servers()
    {
        // "blue" is no known theme, and cmpServers holds padded, blank and repeated lines.
        WriteUserJson("""{"language":"en","theme":"blue","cmpServers":" http://b/ \n\nhttp://a/\nhttp://b/"}""");
        ConfigHelper.Load();
        Assert.Equal(SystemHelper.OsTheme(), ConfigHelper.UserConfig.Theme);
        ConfigHelper.AppConfig = new AppConfig { CmpServers = ["http://a/"] };
        Assert.Equal(["http://a/", "http://b/"], ConfigHelper.CmpServers);

        // A broken user.json keeps the settings already loaded.
        WriteUserJson("{ not json");
        ConfigHelper.Load();
        Assert.Equal("en", ConfigHelper.UserConfig.Language);
        // The library's CRL cache path still ends with a slash after the failed load.
        Assert.EndsWith("/", ConfigHelper.UapkiConfig.CrlCache!.Path);

        // Started from a folder without uapki.json, the user's settings still reach the library.
        File.Delete("uapki.json");
        WriteUserJson("""{"language":"en","offline":true}""");
        ConfigHelper.Load();
        // Rewritten after Load, so later tests find uapki.json again.
        File.WriteAllText("uapki.json", "{}");
        Assert.True(ConfigHelper.UapkiConfig.Offline);
    }

    [AvaloniaFact]
    public void About_shows_the_program_and_library_versions_and_closes()
    {
        WriteUserJson("""{"language":"en","theme":"light"}""");
        ConfigHelper.Load();
        var window = new AboutWindow { DataContext = new AboutViewModel() };
        window.Show();

        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Program version: 1.0.0", texts);
        Assert.Contains("UAPKI library version: " + Uapki.UapkiInfo.Version, texts);
        Click(Button(window, Resources.Btn_Close));
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void Help_opens_the_readme_beside_the_program()
    {
        // The system's opener on Linux is xdg-open: a stand-in one records what it was given.
        string bin = Directory.CreateDirectory(Path.Combine(Home, "bin")).FullName;
        string opened = Path.Combine(Home, "opened.txt");
        // A shell script named xdg-open writes its first argument to opened.txt, so the test can
        // read which path the program asked to open.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        // Owner may read, write and run the script; group and others may read and run it (0755).
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        string path = Environment.GetEnvironmentVariable("PATH")!;
        // Putting the folder first on PATH makes this script the xdg-open that is found.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        var window = new MainWindow { DataContext = new MainWindowViewModel() };
        window.Show();
        try
        {
            Click(Button(window, Resources.Main_Help));
            // The script runs as a separate process, so the test polls up to 50 times at 100 ms,
            // five seconds in all.
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            string readme = File.ReadAllText(opened).Trim();
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "README.md"), readme);
            Assert.True(File.Exists(readme));
        }
        finally
        {
            // PATH is restored even when an assertion fails, so later tests get the system's
            // opener.
            Environment.SetEnvironmentVariable("PATH", path);
            window.Close();
        }
    }

    [AvaloniaFact]
    public async System.Threading.Tasks.Task Message_boxes_show_icon_title_and_text_and_give_the_yes_no_answer()
    {
        var owner = new Window();
        owner.Show();

        // The returned task finishes only once a button closes the box, so it is awaited after the
        // click.
        var info = Dialogs.ShowWindowMessageBox(owner, "Title", "Some text", MessaboxType.Error);
        var box = Owned<MessageBoxWindow>(owner);
        Assert.Equal("Title", box.Title);
        Assert.Equal("avares://ralnoza/Assets/mb_error.svg", box.GetVisualDescendants().OfType<Avalonia.Svg.Skia.Svg>().Single().Path);
        Assert.Contains(box.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Some text");
        Click(Button(box, "ОК"));
        await info;

        var yes = Dialogs.ShowWindowMessageBoxYesNo(owner, "Question", "Sure?");
        var yesBox = Owned<MessageBoxYesNoWindow>(owner);
        Assert.Equal("avares://ralnoza/Assets/mb_question.svg", yesBox.GetVisualDescendants().OfType<Avalonia.Svg.Skia.Svg>().Single().Path);
        Click(Button(yesBox, Resources.Btn_Yes));
        // Yes completes the task with true; No, below, with false.
        Assert.True(await yes);

        var no = Dialogs.ShowWindowMessageBoxYesNo(owner, "Question", "Sure?");
        Click(Button(Owned<MessageBoxYesNoWindow>(owner), Resources.Btn_No));
        Assert.False(await no);
        owner.Close();
    }
}
