/*
 * Drives a key-generation dialog by mapping localized display strings for scenarios and key
 * parameters to enum values and back. The view binds to the display-name collections and selected
 * strings. Changing the scenario recomputes which parameter groups are visible. On Generate,
 * FillParams turns the current selections into a KeyGenResult. A signing key and/or a
 * key-agreement key is then created on a background thread, a CSR is taken for each, and the
 * window is closed with the result. Errors are shown in a message box and leave the window open.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using UapkiClient.Helpers;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels;

public class KeyGenViewModel : BaseViewModel
{
    /// <summary>
    /// The scenario decides which keys FillParams requests and which parameter lists the view
    /// shows.
    /// </summary>
    internal enum KeyGenScenario
    {
        Dstu4145_SignAndKep,
        Dstu4145_SignOnly,
        Dstu4145_KepOnly,
        Ecdsa_SignOnly,
        Rsa_SignOnly,
    }

    /// <summary>
    /// Any value missing from the switch falls back to its enum name, so every scenario still gets
    /// a non-empty label.
    /// </summary>
    private static string ScenarioToDisplay(KeyGenScenario s) => s switch
    {
        KeyGenScenario.Dstu4145_SignAndKep => Resources.KeyGen_Scenario_DstuSignAndKep,
        KeyGenScenario.Dstu4145_SignOnly => Resources.KeyGen_Scenario_DstuSignOnly,
        KeyGenScenario.Dstu4145_KepOnly => Resources.KeyGen_Scenario_DstuKepOnly,
        KeyGenScenario.Ecdsa_SignOnly => Resources.KeyGen_Scenario_EcdsaSignOnly,
        KeyGenScenario.Rsa_SignOnly => Resources.KeyGen_Scenario_RsaSignOnly,
        _ => s.ToString(),
    };

    /// <summary>
    /// Reverse lookup by comparing against each localized label. A null or unknown string matches
    /// nothing and yields Dstu4145_SignAndKep, the same default the constructor selects.
    /// </summary>
    private static KeyGenScenario DisplayToScenario(string? display)
    {
        foreach (var s in Enum.GetValues<KeyGenScenario>())
        {
            if (ScenarioToDisplay(s) == display)
                return s;
        }
        return KeyGenScenario.Dstu4145_SignAndKep;
    }

    /// <summary>
    /// These four lists are the only parameters offered per algorithm. DisplayToParam searches only
    /// the list passed to it, so a label from another list can never be accepted.
    /// </summary>
    private static readonly ObservableCollection<KeyParameter> _dstuSignParamValues = new()
    {
        KeyParameter.DstuM233PB, KeyParameter.DstuM257PB, KeyParameter.DstuM307PB, KeyParameter.DstuM367PB, KeyParameter.DstuM431PB
    };

    /// <summary>
    /// The key-agreement list has a single entry, so DisplayToParam always returns DstuM431PB for
    /// it.
    /// </summary>
    private static readonly ObservableCollection<KeyParameter> _dstuKepParamValues = new()
    {
        KeyParameter.DstuM431PB
    };

    private static readonly ObservableCollection<KeyParameter> _ecdsaParamValues = new()
    {
        KeyParameter.P256, KeyParameter.P384, KeyParameter.P521
    };

    private static readonly ObservableCollection<KeyParameter> _rsaParamValues = new()
    {
        KeyParameter.Rsa2048, KeyParameter.Rsa3072, KeyParameter.Rsa4096
    };

    /// <summary>
    /// Rsa1024 and Rsa1536 have labels here but appear in no offered list, so they are never
    /// selectable in this dialog.
    /// </summary>
    private static string ParamToDisplay(KeyParameter p) => p switch
    {
        KeyParameter.DstuM233PB => Resources.KeyParam_M233_PB,
        KeyParameter.DstuM257PB => Resources.KeyParam_M257_PB,
        KeyParameter.DstuM307PB => Resources.KeyParam_M307_PB,
        KeyParameter.DstuM367PB => Resources.KeyParam_M367_PB,
        KeyParameter.DstuM431PB => Resources.KeyParam_M431_PB,
        KeyParameter.P256 => Resources.KeyParam_P256,
        KeyParameter.P384 => Resources.KeyParam_P384,
        KeyParameter.P521 => Resources.KeyParam_P521,
        KeyParameter.Rsa1024 => Resources.KeyParam_RSA1024,
        KeyParameter.Rsa1536 => Resources.KeyParam_RSA1536,
        KeyParameter.Rsa2048 => Resources.KeyParam_RSA2048,
        KeyParameter.Rsa3072 => Resources.KeyParam_RSA3072,
        KeyParameter.Rsa4096 => Resources.KeyParam_RSA4096,
        _ => Resources.KeyParam_Unsupported,
    };

    /// <summary>
    /// Falls back to the first entry when nothing matches, including a null display forced through
    /// with "!". For example, a null DSTU sign selection yields DstuM233PB rather than the
    /// constructor's DstuM257PB. This relies on every list being non-empty, which holds for the
    /// four lists above.
    /// </summary>
    private static KeyParameter DisplayToParam(string display, ObservableCollection<KeyParameter> available)
    {
        foreach (var p in available)
        {
            if (ParamToDisplay(p) == display)
                return p;
        }
        return available[0];
    }

    private static ObservableCollection<string> ToDisplayNames(ObservableCollection<KeyParameter> values)
    {
        var result = new ObservableCollection<string>();
        foreach (var p in values)
            result.Add(ParamToDisplay(p));
        return result;
    }

    /// <summary>
    /// The enum copy of the selection is kept beside the display string, so the Show* properties
    /// and FillParams do not need to parse text.
    /// </summary>
    private KeyGenScenario _selectedScenario;
    private string? _selectedScenarioDisplay;

    internal ObservableCollection<string> ScenarioDisplayNames { get; }
 
    internal string? SelectedScenarioDisplay
    {
        get { return _selectedScenarioDisplay; }
        set
        {
            // The enum and the visibility notifications are updated only when the string actually
            // changes. The Show* properties are computed, so they must be announced here for the
            // view to refresh.
            if (SetProperty(ref _selectedScenarioDisplay, value))
            {
                _selectedScenario = DisplayToScenario(value);
                OnPropertyChanged(nameof(ShowDstuSignParams));
                OnPropertyChanged(nameof(ShowDstuKepParams));
                OnPropertyChanged(nameof(ShowEcdsaParams));
                OnPropertyChanged(nameof(ShowRsaParams));
            }
        }
    }

    /// <summary>
    /// The DSTU signing parameters are shown for both scenarios that create a DSTU signing key.
    /// </summary>
    internal bool ShowDstuSignParams => _selectedScenario switch
    {
        KeyGenScenario.Dstu4145_SignAndKep => true,
        KeyGenScenario.Dstu4145_SignOnly => true,
        _ => false,
    };

    /// <summary>
    /// The DSTU key-agreement parameter is shown for both scenarios that create a key-agreement
    /// key.
    /// </summary>
    internal bool ShowDstuKepParams => _selectedScenario switch
    {
        KeyGenScenario.Dstu4145_SignAndKep => true,
        KeyGenScenario.Dstu4145_KepOnly => true,
        _ => false,
    };

    internal bool ShowEcdsaParams => _selectedScenario == KeyGenScenario.Ecdsa_SignOnly;
    internal bool ShowRsaParams => _selectedScenario == KeyGenScenario.Rsa_SignOnly;

    private bool _isGenerating;
    internal bool IsGenerating
    {
        get { return _isGenerating; }
        // FormEnabled is derived from _isGenerating, so its change is raised here alongside
        // IsGenerating.
        set { if (SetProperty(ref _isGenerating, value)) { OnPropertyChanged(nameof(FormEnabled)); } }
    }

    internal bool FormEnabled => !_isGenerating;

    private string _statusText;
    internal string StatusText
    {
        get { return _statusText; }
        set { SetProperty(ref _statusText, value); }
    }

    /// <summary>
    /// Builds the label lists once and sets defaults directly on the backing fields. No change
    /// notifications are raised at construction time.
    /// </summary>
    public KeyGenViewModel()
    {
        _statusText = "";
        ScenarioDisplayNames = new()
        {
            ScenarioToDisplay(KeyGenScenario.Dstu4145_SignAndKep),
            ScenarioToDisplay(KeyGenScenario.Dstu4145_SignOnly),
            ScenarioToDisplay(KeyGenScenario.Dstu4145_KepOnly),
            ScenarioToDisplay(KeyGenScenario.Ecdsa_SignOnly),
            ScenarioToDisplay(KeyGenScenario.Rsa_SignOnly),
        };
        DstuSignParamNames = ToDisplayNames(_dstuSignParamValues);
        DstuKepParamNames  = ToDisplayNames(_dstuKepParamValues);
        EcdsaParamNames    = ToDisplayNames(_ecdsaParamValues);
        RsaParamNames      = ToDisplayNames(_rsaParamValues);

        // Defaults are DSTU sign plus key agreement, with M257 for signing, M431 for key
        // agreement, P256 and RSA 2048.
        _selectedScenario = KeyGenScenario.Dstu4145_SignAndKep;
        _selectedScenarioDisplay = ScenarioToDisplay(_selectedScenario);
        _selectedDstuSignDisplay = ParamToDisplay(KeyParameter.DstuM257PB);
        _selectedDstuKepDisplay  = ParamToDisplay(KeyParameter.DstuM431PB);
        _selectedEcdsaDisplay    = ParamToDisplay(KeyParameter.P256);
        _selectedRsaDisplay      = ParamToDisplay(KeyParameter.Rsa2048);
     }

    internal ObservableCollection<string> DstuSignParamNames { get; }
    private string? _selectedDstuSignDisplay;
    internal string? SelectedDstuSignDisplay { get { return _selectedDstuSignDisplay; } set { SetProperty(ref _selectedDstuSignDisplay, value); } }

    internal ObservableCollection<string> DstuKepParamNames { get; }
    private string? _selectedDstuKepDisplay;
    internal string? SelectedDstuKepDisplay { get { return _selectedDstuKepDisplay; } set { SetProperty(ref _selectedDstuKepDisplay, value); } }

    internal ObservableCollection<string> EcdsaParamNames { get; }
    private string? _selectedEcdsaDisplay;
    internal string? SelectedEcdsaDisplay { get { return _selectedEcdsaDisplay; } set { SetProperty(ref _selectedEcdsaDisplay, value); } }

    internal ObservableCollection<string> RsaParamNames { get; }
    private string? _selectedRsaDisplay;
    internal string? SelectedRsaDisplay { get { return _selectedRsaDisplay; } set { SetProperty(ref _selectedRsaDisplay, value); } }

    /// <summary>
    /// Writes only the members for the keys the chosen scenario needs. The fields for the other key
    /// are not touched here, so the generation steps skip that key.
    /// </summary>
    private void FillParams(KeyGenResult result)
    {
        switch (_selectedScenario)
        {
            case KeyGenScenario.Dstu4145_SignAndKep:
                result.genSignKey       = true;
                result.genKepKey        = true;
                result.signKeyAlgo      = KeyAlgo.Dstu4145;
                result.kepKeyAlgo       = KeyAlgo.Dstu4145;
                result.signKeyParameter = DisplayToParam(_selectedDstuSignDisplay!, _dstuSignParamValues);
                result.kepKeyParameter  = DisplayToParam(_selectedDstuKepDisplay!,  _dstuKepParamValues);
                break;
            case KeyGenScenario.Dstu4145_SignOnly:
                result.genSignKey       = true;
                result.signKeyAlgo      = KeyAlgo.Dstu4145;
                result.signKeyParameter = DisplayToParam(_selectedDstuSignDisplay!, _dstuSignParamValues);
                break;
            case KeyGenScenario.Dstu4145_KepOnly:
                result.genKepKey        = true;
                result.kepKeyAlgo       = KeyAlgo.Dstu4145;
                result.kepKeyParameter  = DisplayToParam(_selectedDstuKepDisplay!,  _dstuKepParamValues);
                break;
            case KeyGenScenario.Ecdsa_SignOnly:
                result.genSignKey       = true;
                result.signKeyAlgo      = KeyAlgo.Ecdsa;
                result.signKeyParameter = DisplayToParam(_selectedEcdsaDisplay!, _ecdsaParamValues);
                break;
            case KeyGenScenario.Rsa_SignOnly:
                result.genSignKey       = true;
                result.signKeyAlgo      = KeyAlgo.Rsa;
                result.signKeyParameter = DisplayToParam(_selectedRsaDisplay!, _rsaParamValues);
                break;
        }
    }

    /// <summary>
    /// Generation runs with the form disabled, and the finally block always re-enables it and
    /// clears the status. This happens whether the window closes or an error is shown.
    /// </summary>
    internal async Task OnGenerateButtonClick(Window owner)
    {
        IsGenerating = true;
        try
        {
            var result = new KeyGenResult();
            FillParams(result);
            // The timestamp is taken once in UTC, so both keys created in one run share the same
            // minute in their labels.
            var dt = DateTime.Now.ToUniversalTime();

            // The signing key is created before the key-agreement key. If it throws, the second
            // step is skipped and the window stays open.
            if (result.genSignKey && result.signKeyParameter != null)
            {
                StatusText = $"{Resources.KeyGen_Generate}...";
                // Key generation and CSR creation run on a thread-pool thread to keep the UI
                // responsive. The awaits resume on the caller's context, so StatusText is set from
                // there.
                await Task.Run(() =>
                {
                    result.signKeyId = Uapki.GenerateKey(
                        $"SIG:{dt:yyyy-MM-dd HH:mm}",
                        "LANRARIA CA Client",
                        result.signKeyAlgo.Oid(),
                        result.signKeyParameter!.Value.Oid(),
                        false);
                    // The new key is selected before GetCsr, so the CSR requested next follows
                    // that selection. Only DSTU keys pass an explicit signature algorithm; other
                    // algorithms pass null.
                    Uapki.SelectKey(result.signKeyId);
                    result.signKeyCsr = Uapki.GetCsr(result.signKeyAlgo == KeyAlgo.Dstu4145 ? SignAlgo.Dstu4145 : null);
                });
            }

            // Same sequence as the signing key, except the label prefix and the final argument to
            // GenerateKey differ.
            if (result.genKepKey && result.kepKeyParameter != null)
            {
                StatusText = $"{Resources.KeyGen_Generate}...";
                await Task.Run(() =>
                {
                    result.kepKeyId = Uapki.GenerateKey(
                        $"KEP:{dt:yyyy-MM-dd HH:mm}",
                        "LANRARIA CA Client",
                        result.kepKeyAlgo.Oid(),
                        result.kepKeyParameter!.Value.Oid(),
                        true);
                    Uapki.SelectKey(result.kepKeyId);
                    result.kepKeyCsr = Uapki.GetCsr(result.kepKeyAlgo == KeyAlgo.Dstu4145 ? SignAlgo.Dstu4145 : null);
                });
            }

            // The result is stored and also passed to Close, so the caller can read it either way.
            dialogResult = result;
            owner.Close(result);
        }
        catch (UapkiException ex)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, ex.Message, MessaboxType.Error);
        }
        catch (Exception ex)
        {
            await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message, MessaboxType.Error);
        }
        finally
        {
            IsGenerating = false;
            StatusText = "";
        }
    }

    /// <summary>
    /// Cancel is ignored while generation is in progress, so the dialog cannot close with a partial
    /// result. Otherwise it closes with a null result.
    /// </summary>
    internal void OnCancelButtonClick(Window owner)
    {
        if (_isGenerating)
            return;
        dialogResult = null;
        owner.Close(dialogResult);
    }
}
