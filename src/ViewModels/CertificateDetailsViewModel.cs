/*
 * Builds the field list of the details window once, in the constructor, from the parsed
 * certificate. Each field becomes a caption and value row; rows with no value are left out, and
 * the first row starts selected. Selecting a row raises a change notice for the detail text that
 * shows its value. The two check buttons ask the library for the status by CRL or by OCSP on a
 * pool thread, keep the buttons disabled until it returns, and show the outcome or the error in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using UapkiClient.Helpers;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    /// <summary>
    /// View model for the certificate details window: one row per field or extension the
    /// certificate carries, the selected row's whole value, and its checks by CRL and by OCSP.
    /// </summary>
    public class CertificateDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed caption and display text for one grid row. Multi-valued fields hold their values
        /// joined by line breaks.
        /// </summary>
        public class FieldRow
        {
            public FieldRow(string fieldName, string valueText)
            {
                FieldName = fieldName;
                ValueText = valueText;
            }

            public string FieldName { get; }
            public string ValueText { get; }
        }

        private readonly CertificateInfo _certInfo;
        private FieldRow? _selectedExtensionItem;
        private bool _isEnabled = true;

        public CertificateDetailsViewModel(CertificateInfo certInfo)
        {
            _certInfo = certInfo;
            var rows = new List<FieldRow>();
            // Skips null and empty values, so a field the certificate lacks, or a list that joins
            // to nothing, adds no row.
            void Add(string caption, string? value)
            {
                if (!string.IsNullOrEmpty(value))
                    rows.Add(new FieldRow(caption, value));
            }
            // Joins with "\n". An empty list gives "", which Add then drops.
            static string Lines(IEnumerable<string> values) => string.Join("\n", values);

            // The prefix makes this value never empty, so Version always has a row. A version of 3
            // shows as "V3".
            Add(Resources.Version, "V" + certInfo.Version);
            Add(Resources.SerialNumber, certInfo.SerialNumber);
            Add(Resources.SignAlgo, certInfo.SignAlgo);
            Add(Resources.Issuer, certInfo.Issuer.AsString);
            // Formatted as dd.MM.yyyy HH:mm:ss with " UTC" appended; no time zone conversion
            // happens here.
            Add(Resources.NotBefore, certInfo.Validity.NotBefore.ToString("dd.MM.yyyy HH:mm:ss") + " UTC");
            Add(Resources.NotAfter, certInfo.Validity.NotAfter.ToString("dd.MM.yyyy HH:mm:ss") + " UTC");
            Add(Resources.Subject, certInfo.Subject.AsString);
            Add(Resources.DRFO, certInfo.DRFO);
            Add(Resources.EDRPOU, certInfo.EDRPOU);
            Add(Resources.EDDR, certInfo.EDDR);
            Add(Resources.NBU, certInfo.NBU);
            Add(Resources.SPMF, certInfo.SPMF);
            Add(Resources.PublicKeyType, certInfo.PublicKeyType);
            // The appended unit makes this value never empty, so the key length row is present
            // even when the length itself is missing.
            Add(Resources.PublicKeyLength, certInfo.PublicKeyLength + " " + Resources.Bits);
            Add(Resources.PublicKeyParameters, certInfo.PublicKeyParameters);
            Add(Resources.PublicKey, certInfo.PublicKey);
            Add(Resources.SubjectKeyId, certInfo.SubjectKeyIdentifier);
            Add(Resources.IssuerKeyId, certInfo.IssuerKeyId);
            // The library names the key usage bits as the resources do.
            Add(Resources.KeyUsage, Lines(certInfo.KeyUsage.Bits.Select(b => Resources.ResourceManager.GetString(b) ?? b)));
            // The three purposes with their own resource text get a readable name; any other OID
            // is shown in dotted form.
            Add(Resources.ExtendedKeyUsage, Lines(certInfo.ExtendedKeyUsage.Select(ExtendedKeyUsageName)));
            // A null IsCa leaves the basic constraints row out. False reads as end entity. The
            // path length line is added only when one is set, so a CA with limit 0 gets two lines.
            if (certInfo.IsCa != null)
            {
                Add(Resources.BasicConstraints, Resources.SubjectType + ": " +
                    (certInfo.IsCa == true ? Resources.SubjectTypeCa : Resources.SubjectTypeEndEntity) +
                    (certInfo.PathLenConstraint != null ? "\n" + Resources.PathLenConstraint + ": " + certInfo.PathLenConstraint : ""));
            }
            Add(Resources.CertificatePolicies, Lines(certInfo.CertificatePolicies));
            Add(Resources.CRLDistributionPoints, Lines(certInfo.CRLDistributionPoints));
            Add(Resources.FreshestCRL, Lines(certInfo.FreshestCRL));
            Add(Resources.OcspAccessInfo, Lines(certInfo.OcspAccessInfo));
            Add(Resources.SubjectAltName, certInfo.SubjectAltName);
            Add(Resources.QualifiedStatementInfo, Lines(certInfo.QualifiedStatementInfo));
            // The collection is built once here; nothing adds or removes rows later.
            ExtensionsForDataGrid = new(rows);
            // Set on the field, so no change notice is raised during construction. The detail text
            // reads the same field, so it already shows the first row's value. With no rows this
            // is null and the detail text is empty.
            _selectedExtensionItem = rows.FirstOrDefault();
        }

        /// <summary>
        /// Any OID other than these three is returned unchanged.
        /// </summary>
        private static string ExtendedKeyUsageName(string oid) => oid switch
        {
            "1.3.6.1.5.5.7.3.9" => Resources.EkuOcspSigning,
            "1.3.6.1.5.5.7.3.8" => Resources.EkuTspSigning,
            "1.3.6.1.5.5.7.3.28" => Resources.EkuCmp,
            _ => oid,
        };

        public ObservableCollection<FieldRow> ExtensionsForDataGrid { get; }

        public FieldRow? SelectedExtensionItem
        {
            get => _selectedExtensionItem;
            set
            {
                // SetProperty returns true only on a real change. The detail text has no setter,
                // so its change is announced here as well.
                if (SetProperty(ref _selectedExtensionItem, value))
                    OnPropertyChanged(nameof(DetailExtValueDisplayText));
            }
        }

        /// <summary>
        /// Empty when no row is selected.
        /// </summary>
        public string DetailExtValueDisplayText => _selectedExtensionItem?.ValueText ?? "";

        /// <summary>Off while a check runs, so the buttons cannot start a second one.</summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public Task OnVerifyByCrlButtonClick(Window owner) => VerifyAsync(owner, false);

        public Task OnVerifyByOcspButtonClick(Window owner) => VerifyAsync(owner, true);

        /// <summary>
        /// IsEnabled is cleared before the call and set back in finally. The buttons therefore come
        /// back even when the library throws or showing a box fails.
        /// </summary>
        private async Task VerifyAsync(Window owner, bool byOcsp)
        {
            IsEnabled = false;
            try
            {
                // The library call runs on the thread pool so the window stays responsive while it
                // waits.
                CertStatus status = await Task.Run(() => Uapki.VerifyCert(_certInfo.CertId, byOcsp));
                // Every status other than Good or Revoked is shown with the expired text.
                string text = (byOcsp ? Resources.CertDetails_OcspStatusPrefix : Resources.CertDetails_CrlStatusPrefix) + status.Status switch
                {
                    CertStatusCode.Good => Resources.CertDetails_StatusGood,
                    CertStatusCode.Revoked => Resources.CertDetails_StatusRevoked,
                    _ => Resources.CertDetails_StatusExpired,
                };
                // Revocation time and reason are added only for a revoked certificate.
                if (status.Status == CertStatusCode.Revoked)
                {
                    text += "\n" + string.Format(Resources.CertDetails_RevocationTime, status.RevocationTime?.ToString("dd.MM.yyyy HH:mm:ss") + " UTC");
                    text += "\n" + string.Format(Resources.CertDetails_RevocationReason, status.RevocationReason);
                }
                // A bad signature on the CRL or the OCSP response is noted even for a good status,
                // and it turns the box into a warning.
                if (!status.SignatureValid)
                {
                    text += "\n" + (byOcsp ? Resources.CertDetails_OcspSignatureInvalid : Resources.CertDetails_CrlSignatureInvalid);
                }
                // The box is Info only when the status is good and the signature is valid;
                // anything else is a warning.
                await Dialogs.ShowWindowMessageBox(owner, Resources.CertDetails_StatusTitle, text,
                    status.Status == CertStatusCode.Good && status.SignatureValid ? MessaboxType.Info : MessaboxType.Warning);
            }
            catch (UapkiException e)
            {
                // Library errors and all other errors get different titles; neither is rethrown.
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_CryptoLibError, e.Message, MessaboxType.Error);
            }
            catch (Exception e)
            {
                await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, e.Message, MessaboxType.Error);
            }
            finally
            {
                IsEnabled = true;
            }
        }

        public void OnCancelButtonClick(Window owner)
        {
            owner.Close();
        }
    }
}
