/*
 * Backs a settings dialog. The constructor copies each value from ConfigHelper.UserConfig into a
 * private field, and the view edits only those copies through the properties. Save writes every
 * field back, persists the config, applies the interface settings and closes the window. Cancel
 * only closes, so unsaved edits are dropped. Language and theme are shown as localized display
 * strings and mapped to and from short config codes, while the folder buttons open a picker and
 * store the chosen path with a trailing separator.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using UapkiClient.Helpers;

namespace UapkiClient.ViewModels;

public class ParametersViewModel : BaseViewModel
{
    private string _selectedLanguage;
    private string _selectedTheme;
    private bool _offline;
    private bool _useCrlOnly;
    private bool _useDeltaCrl;
    private bool _findCerts;
    private string _trustedSites;
    private string _cmpServers;
    private string _certsDir;
    private string _crlsDir;
    private bool _skipCertValidationBeforeSign;
    private bool _skipUpdateCheck;

    private static string LangUkDisplay => Resources.Params_LangDisplayUk;
    private static string LangEnDisplay => Resources.Params_LangDisplayEn;
    private static string ThemeDarkDisplay => Resources.Params_ThemeDisplayDark;
    private static string ThemeLightDisplay => Resources.Params_ThemeDisplayLight;

    public ParametersViewModel()
    {
        // These lists hold localized display text, not config codes, so SelectedLanguage and
        // SelectedTheme must match one of these strings to map back correctly.
        Languages = [LangUkDisplay, LangEnDisplay];
        Themes = [ThemeDarkDisplay, ThemeLightDisplay];
        var config = ConfigHelper.UserConfig;
        // Any stored language other than "uk" is shown as English. For example, a stored "de"
        // displays as English and is saved back as "en".
        _selectedLanguage = LangToDisplay(config.Language);
        _selectedTheme = ThemeToDisplay(config.Theme);
        _offline = config.Offline;
        _useCrlOnly = config.ValidateByCrlOnly;
        _useDeltaCrl = config.UseDeltaCrl;
        _findCerts = config.SearchCertsByCmp;
        _trustedSites = config.TrustedSites;
        _cmpServers = config.CmpServers;
        _certsDir = config.CertsCacheDir;
        _crlsDir = config.CrlsCacheDir;
        _skipCertValidationBeforeSign = config.SkipCertValidationBeforeSign;
        _skipUpdateCheck = config.SkipUpdates;
    }
    public ObservableCollection<string> Languages { get; }
    public ObservableCollection<string> Themes { get; }

    public string SelectedLanguage
    {
        get => _selectedLanguage;
        set => SetProperty(ref _selectedLanguage, value);
    }

    public string SelectedTheme
    {
        get => _selectedTheme;
        set => SetProperty(ref _selectedTheme, value);
    }

    public bool Offline
    {
        get => _offline;
        set => SetProperty(ref _offline, value);
    }

    public bool ValidateByCrlOnly
    {
        get => _useCrlOnly;
        set => SetProperty(ref _useCrlOnly, value);
    }

    public bool UseDeltaCrl
    {
        get => _useDeltaCrl;
        set => SetProperty(ref _useDeltaCrl, value);
    }

    public bool SearchCertsByCmp
    {
        get => _findCerts;
        set => SetProperty(ref _findCerts, value);
    }

    public string TrustedSites
    {
        get => _trustedSites;
        set => SetProperty(ref _trustedSites, value);
    }

    public string CmpServers
    {
        get => _cmpServers;
        set => SetProperty(ref _cmpServers, value);
    }

    public string CertsCacheDir
    {
        get => _certsDir;
        set => SetProperty(ref _certsDir, value);
    }

    public string CrlsCacheDir
    {
        get => _crlsDir;
        set => SetProperty(ref _crlsDir, value);
    }

    public bool SkipCertValidationBeforeSign
    {
        get => _skipCertValidationBeforeSign;
        set => SetProperty(ref _skipCertValidationBeforeSign, value);
    }

    public bool SkipUpdateCheck
    {
        get => _skipUpdateCheck;
        set => SetProperty(ref _skipUpdateCheck, value);
    }

    /// <summary>
    /// UserConfig is left untouched here, so edits held in the fields are lost.
    /// </summary>
    internal void OnCancelButtonClick(Window window)
    {
        window.Close();
    }

    internal void OnSaveButtonClick(Window window)
    {
        // Every field is assigned before SaveUserConfig persists them, and ApplyInterfaceSettings
        // runs only after that, followed by closing the window.
        ConfigHelper.UserConfig.Language = LangToConfig(SelectedLanguage);
        ConfigHelper.UserConfig.Theme = ThemeToConfig(SelectedTheme);
        ConfigHelper.UserConfig.Offline = Offline;
        ConfigHelper.UserConfig.ValidateByCrlOnly = ValidateByCrlOnly;
        ConfigHelper.UserConfig.UseDeltaCrl = UseDeltaCrl;
        ConfigHelper.UserConfig.SearchCertsByCmp = SearchCertsByCmp;
        ConfigHelper.UserConfig.TrustedSites = TrustedSites;
        ConfigHelper.UserConfig.SkipCertValidationBeforeSign = SkipCertValidationBeforeSign;
        ConfigHelper.UserConfig.SkipUpdates = SkipUpdateCheck;
        ConfigHelper.UserConfig.CertsCacheDir = CertsCacheDir;
        ConfigHelper.UserConfig.CrlsCacheDir = CrlsCacheDir;
        ConfigHelper.UserConfig.CmpServers = CmpServers;
        ConfigHelper.SaveUserConfig();
        ConfigHelper.ApplyInterfaceSettings();
        window.Close();
    }

    internal async Task OnSelectCertsCacheDirClick(Window owner)
    {
        // A null path covers cancellation, a missing storage provider and a picker failure alike,
        // and in each case the current directory is kept.
        string? path = await PickFolderAsync(owner, Resources.Params_CertsCache);
        if (path is not null)
            CertsCacheDir = AppendSeparator(path);
    }

    internal async Task OnSelectCrlsCacheDirClick(Window owner)
    {
        string? path = await PickFolderAsync(owner, Resources.Params_CrlsCache);
        if (path is not null)
            CrlsCacheDir = AppendSeparator(path);
    }

    // ── helpers ──────────────────────────────────────────────────────────────

    private static string LangToDisplay(string lang) => lang switch
    {
        "uk" => LangUkDisplay,
        _    => LangEnDisplay,
    };

    /// <summary>
    /// The comparison is a guard against the current resource string because a localized display
    /// value cannot be a constant pattern. Any other input, including null, saves as "en".
    /// </summary>
    private static string LangToConfig(string display) => display switch
    {
        _ when display == LangUkDisplay => "uk",
        _ => "en",
    };

    private static string ThemeToDisplay(string theme) => theme switch
    {
        "dark" => ThemeDarkDisplay,
        _      => ThemeLightDisplay,
    };

    /// <summary>
    /// Only the exact dark display string maps to "dark", and everything else, including null,
    /// saves as "light".
    /// </summary>
    private static string ThemeToConfig(string display) => display switch
    {
        _ when display == ThemeDarkDisplay => "dark",
        _ => "light",
    };

    /// <summary>
    /// The separator is chosen from the running OS. For example, "C:\Certs" becomes "C:\Certs\" on
    /// Windows, and "/home/u/certs" becomes "/home/u/certs/" elsewhere.
    /// </summary>
    private static string AppendSeparator(string path) =>
        path + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "\\" : "/");

    private static async Task<string?> PickFolderAsync(Window owner, string title)
    {
        try
        {
            // When owner is null, the main window's provider is used, but only under a classic
            // desktop lifetime; otherwise the method gives up with null.
            var provider = owner?.StorageProvider
                ?? (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                    ?.MainWindow?.StorageProvider;
            if (provider is null)
                return null;

            var folders = await provider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = title,
                AllowMultiple = false,
            });
            // Only the first selected folder is used. TryGetLocalPath yields null for a folder
            // with no local file system path, which callers then treat like a cancel.
            return folders?.Count > 0 ? folders[0].TryGetLocalPath() : null;
        }
        catch
        {
            // Any exception from the picker is swallowed, so callers cannot tell a failure from a
            // cancelled dialog.
            return null;
        }
    }
}
