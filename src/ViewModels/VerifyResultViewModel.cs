/*
 * Turns a signature validation result into one table row per signature and opens a details window
 * for the selected row. The constructor builds each row's status text with
 * SignatureDetailsViewModel.GetStatus, the signer's common name from its certificate id, and a
 * display time. SelectedRow changes also notify RowSelected so the view can enable its button.
 */
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using UapkiClient.Helpers;
using UapkiClient.Views;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels;

public class SignatureRow
{
    public int Index { get; init; }
    /// <summary>
    /// One-based label from the zero-based Index, so Index 0 shows "1".
    /// </summary>
    public string Number => (Index + 1).ToString();
    public SignatureData Data { get; init; } = null!;
    public string Signer { get; init; } = "";
    public string Status { get; init; } = "";
    public string Format { get; init; } = "";
    public string Time { get; init; } = "";
}

public class VerifyResultViewModel : BaseViewModel
{
    private SignatureRow? _selectedRow;
    /// <summary>
    /// Signature count, passed with the row index to the details window.
    /// </summary>
    private readonly int _total;

    public VerifyResultViewModel(ValidationResult response)
    {
        ObservableCollection<SignatureRow> rows = [];
        _total = response.SignatureInfos.Count;

        for (int i = 0; i < response.SignatureInfos.Count; i++)
        {
            SignatureData sig = response.SignatureInfos[i];
            (string statusText, var _) = SignatureDetailsViewModel.GetStatus(sig);

            string signer = "";
            if (!string.IsNullOrEmpty(sig.SignerCertId))
            {
                // Any failure of the certificate lookup shows the unknown-signer text; a missing
                // id leaves the signer blank.
                try { signer = UapkiNet.Uapki.GetCertInfo(sig.SignerCertId).Subject.CN ?? ""; }
                catch { signer = Resources.VerifyResult_UnknownSigner; }
            }

            string timeStr = "";
            // The timestamp time is used only when both its signature and digest statuses are
            // "VALID"; otherwise SigningTime is used, else the field stays blank. Times are
            // formatted as day.month.year hours:minutes.
            if (sig.SignatureTS is { StatusSignature: "VALID", StatusDigest: "VALID" })
            {
                timeStr = sig.SignatureTS.GenTime.ToString("dd.MM.yyyy HH:mm");
            }
            else if (sig.SigningTime.HasValue)
            {
                timeStr = sig.SigningTime.Value.ToString("dd.MM.yyyy HH:mm");
            }

            rows.Add(new()
            {
                Index = i,
                Signer = signer,
                Status = statusText,
                Format = sig.SignatureFormat,
                Time = timeStr,
                Data = sig
            });
        }

        Signatures = rows;
    }

    internal ObservableCollection<SignatureRow> Signatures { get; }

    internal SignatureRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            // RowSelected is re-raised only when SetProperty reports that the selection actually
            // changed.
            if (SetProperty(ref _selectedRow, value))
                OnPropertyChanged(nameof(RowSelected));
        }
    }

    internal bool RowSelected => _selectedRow is not null;

    internal async Task OnViewButtonClick(Window owner)
    {
        // With no row selected the click does nothing.
        if (_selectedRow is null)
            return;
            
        SignatureDetailsWindow detailsWindow = new()
        {
            DataContext = new SignatureDetailsViewModel(_selectedRow.Data, _selectedRow.Index, _total),
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        await detailsWindow.ShowDialog(owner);
    }

    internal void OnCloseButtonClick(Window window)
    {
        window.Close();
    }
}
