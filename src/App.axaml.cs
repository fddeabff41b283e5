/*
 * Loads the configuration first, since the library is initialized from it, then sets up the theme
 * manager and the library. A desktop lifetime gets its main window, and the CA certificate refresh
 * and the update check are started without being awaited.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using UapkiClient.Helpers;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using UapkiNet;

namespace UapkiClient;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        ConfigHelper.Load();
        ThemeManager.Init();
        Uapki.Init(ConfigHelper.UapkiConfig);
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
        }
        _ = CertSearchHelper.UpdateCaCertsAsync();
        _ = UpdateChecker.CheckForUpdatesAsync();
        base.OnFrameworkInitializationCompleted();
    }
}
