/*
 * Turns one signature verification result into what a details window shows: a caption, a status
 * text with a severity that also picks the icon, and a multi-line report. The constructor computes
 * all of these once. GetStatus ranks the checks into a single verdict, while BuildDetailsText
 * writes each check out separately, including signer certificate data fetched through GetCertInfo.
 * The report is kept in a field and used both for display and by the save handler, so a saved file
 * matches what was shown, including its verification time.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using System.IO;
using UapkiClient.Helpers;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class SignatureDetailsViewModel : BaseViewModel
    {
        public SignatureDetailsViewModel(SignatureData data, int sigIndex, int totalSigs)
        {
            (Status, StatusType) = GetStatus(data);
            // sigIndex is zero-based, so sigIndex 1 with totalSigs 3 is shown as signature 2 of 3;
            // with a single signature the index is not used.
            Caption = totalSigs > 1 ? string.Format(Resources.SigDetails_CaptionMultiple, sigIndex + 1, totalSigs) : Resources.SigDetails_CaptionSingle;
            _detailsText = BuildDetailsText(data);
        }
        
        public string Caption { get; }
        public string Status { get; }
        public MessaboxType StatusType { get; }
        public string DetailsText => _detailsText;
        /// <summary>
        /// Notification, the severity of a fully valid result, has no arm of its own and falls to
        /// the info icon through the default arm.
        /// </summary>
        public string ImageSource =>
            StatusType switch
            {
                MessaboxType.Warning => "avares://ralnoza/Assets/mb_warning.svg",
                MessaboxType.Error => "avares://ralnoza/Assets/mb_error.svg",
                _ => "avares://ralnoza/Assets/mb_info.svg"
            };
        
        /// <summary>
        /// The checks run in a fixed order and the first failure decides: signature and digest,
        /// then trust in the root, then the overall status. For example, a VALID signature and
        /// digest with a trusted root and Status "INDETERMINATE" gives the indeterminate text as a
        /// Warning. All comparisons are exact, case-sensitive string matches.
        /// </summary>
        internal static (string, MessaboxType) GetStatus(SignatureData data)
        {
            if (!(data.StatusSignature == "VALID" && data.StatusMessageDigest == "VALID"))
            {
                return (Resources.SigDetails_StatusInvalid, MessaboxType.Error);
            }

            var trustedChain = true;

            // A null chain, or a chain with no self-signed certificate, leaves trustedChain true.
            // Otherwise only the first self-signed certificate found decides, through its Trusted
            // flag, and the break means any later ones are never looked at.
            if (data.CertificateChain is not null)
            {
                foreach (var cert in data.CertificateChain)
                {
                    if (cert.SelfSigned && trustedChain)
                    {
                        trustedChain = cert.Trusted;
                        break;
                    }
                }
            }

            if (!trustedChain)
            {
                return (Resources.SigDetails_StatusUntrustedRoot, MessaboxType.Error);
            }

            if (data.Status == "TOTAL-VALID")
            {
                return (Resources.SigDetails_StatusValid, MessaboxType.Notification);
            }

            if (data.Status == "INDETERMINATE")
            {
                return (Resources.SigDetails_StatusIndeterminate, MessaboxType.Warning);
            }
            
            // Any other Status value, null included, lands here as not valid.
            return  (Resources.SigDetails_StatusNotValid, MessaboxType.Error);

        }

        /// <summary>
        /// Unlike GetStatus, which returns at the first failure, this writes every section whatever
        /// the earlier results were. An invalid signature therefore still gets its timestamp,
        /// signer data and missing certificates or CRLs listed. AppendLine with no argument adds
        /// the blank lines that separate sections.
        /// </summary>
        private static string BuildDetailsText(SignatureData data)
        {
            var sb = new StringBuilder();

            if (data.StatusSignature == "VALID" && data.StatusMessageDigest == "VALID")
            {
                sb.AppendLine(Resources.SigDetails_SignatureValid);
            }
            else
            {
                sb.AppendLine(Resources.SigDetails_StatusInvalid);
            }

            if (data.Status == "TOTAL-VALID")
            {
                sb.AppendLine(Resources.SigDetails_CertStatusValid);
            }
            else if (data.Status == "INDETERMINATE")
            {
                sb.AppendLine(Resources.SigDetails_CertStatusIndeterminate);
            }
            else
            {
                sb.AppendLine(Resources.SigDetails_CertStatusNotValid);
            }

            // Same trust rule as in GetStatus: the first self-signed certificate in the chain
            // decides, and no chain means no warning line.
            var trustedChain = true;

            if (data.CertificateChain is not null)
            {
                foreach (var cert in data.CertificateChain)
                {
                    if (cert.SelfSigned)
                    {
                        trustedChain = cert.Trusted;
                        break;
                    }
                }
            }

            if (!trustedChain)
            {
                sb.AppendLine(Resources.SigDetails_UntrustedRootWarning);
            }

            sb.AppendLine();

            // The generation time is printed only when both the timestamp's signature and its
            // digest are VALID, as day.month.year with a 24-hour clock. A timestamp that is
            // present but fails either check gets the invalid line instead.
            if (data.SignatureTS is not null)
            {
                if (data.SignatureTS.StatusSignature == "VALID" && data.SignatureTS.StatusDigest == "VALID")
                {
                    sb.AppendLine(string.Format(Resources.SigDetails_SignatureTS,
                        data.SignatureTS.GenTime.ToString("dd.MM.yyyy HH:mm:ss")));
                }
                else
                {
                    sb.AppendLine(Resources.SigDetails_SignatureTSInvalid);
                }
            }
            else
            {
                sb.AppendLine(Resources.SigDetails_SignatureTSMissing);
            }

            sb.AppendLine(string.Format(Resources.SigDetails_SignatureFormat, data.SignatureFormat));

            sb.AppendLine();

            // With a null or empty signer id the whole signer block is skipped without any
            // message.
            if (!string.IsNullOrEmpty(data.SignerCertId))
            {
                try
                {
                    // Any exception from GetCertInfo or from reading its fields goes to the catch
                    // below. Lines already appended stay in the builder, so the report can show
                    // part of the signer block followed by the error line.
                    var crt = GetCertInfo(data.SignerCertId);
                    sb.AppendLine(Resources.SigDetails_SignerData);
                    sb.AppendLine(string.Format(Resources.SigDetails_SignerCN, crt.Subject.CN));

                    if (!string.IsNullOrEmpty(crt.Subject.TITLE))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_SignerTitle, crt.Subject.TITLE));
                    }

                    if (!string.IsNullOrEmpty(crt.Subject.O))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_SignerOrg, crt.Subject.O));
                    }

                    if (!string.IsNullOrEmpty(crt.DRFO))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_SignerDRFO, crt.DRFO));
                    }

                    if (!string.IsNullOrEmpty(crt.EDRPOU))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_SignerEDRPOU, crt.EDRPOU));
                    }

                    sb.AppendLine();

                    sb.AppendLine(string.Format(Resources.SigDetails_SignerCA, crt.Issuer.CN));
                    sb.AppendLine(string.Format(Resources.SigDetails_SignerCertSerial, crt.SerialNumber));

                    sb.AppendLine();

                    sb.AppendLine(string.Format(Resources.SigDetails_CertType,
                        crt.IsQualified ? Resources.Qualified : Resources.Advanced));
                    sb.AppendLine(string.Format(Resources.SigDetails_StorageType,
                        crt.IsQscd ? Resources.Qscd : Resources.SigDetails_StorageUnprotected));
                    // The signature counts as qualified only when the certificate is qualified and
                    // the key is on a QSCD. A qualified certificate on unprotected storage is
                    // therefore reported as Advanced.
                    sb.AppendLine(string.Format(Resources.SigDetails_SignType,
                        crt.IsQscd && crt.IsQualified ? Resources.Qualified : Resources.Advanced));
                }
                catch
                {
                    sb.AppendLine(Resources.SigDetails_CertDataError);
                }
            }

            sb.AppendLine();

            // This is the local clock when the view model is built, not when the report is later
            // saved.
            sb.AppendLine(string.Format(Resources.SigDetails_VerificationTime,
                DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")));

            if (data.ExpectedCerts is not null && data.ExpectedCerts.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(Resources.SigDetails_MissingCerts);

                foreach (var cert in data.ExpectedCerts)
                {
                    if (!string.IsNullOrEmpty(cert.Entity))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_MissingCertEntity, cert.Entity));
                    }

                    if (!string.IsNullOrEmpty(cert.KeyId))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_MissingCertKeyId, cert.KeyId));
                    }

                    // The serial line needs both the serial number and the issuer. An entry that
                    // has neither an entity, nor a key id, nor both of these adds nothing under
                    // the heading.
                    if (cert.SerialNumber is not null && cert.Issuer is not null)
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_MissingCertSerial, cert.SerialNumber,
                            cert.Issuer.CN));
                    }
                }
            }
            
            if (data.ExpectedCrls is not null && data.ExpectedCrls.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(Resources.SigDetails_MissingCrls);

                foreach (var crl in data.ExpectedCrls)
                {
                    if (crl.Issuer is not null)
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_MissingCrlIssuer, crl.Issuer.CN));
                    }

                    if (!string.IsNullOrEmpty(crl.Url))
                    {
                        sb.AppendLine(string.Format(Resources.SigDetails_MissingCrlUrl, crl.Url));
                    }
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes the report built in the constructor to a text file the user picks. If the picker
        /// is cancelled it returns null and nothing is written. File.WriteAllTextAsync replaces an
        /// existing file, and any write failure is shown in an error box instead of being thrown to
        /// the caller.
        /// </summary>
        internal async Task OnSaveProtocolButtonClick(Window owner)
        {
            var storageProvider = owner.StorageProvider;
            var dialogOptions = new FilePickerSaveOptions
            {
                Title = Resources.SigDetails_DlgSaveTitle,
                SuggestedFileName = "verification_report.txt",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType(Resources.SigDetails_DlgTextFilesFilter)
                    {
                        Patterns = new[] { "*.txt" }
                    }
                }
            };

            var file = await storageProvider.SaveFilePickerAsync(dialogOptions);
            if (file is not null)
            {
                try
                {
                    await File.WriteAllTextAsync(file.Path.LocalPath, _detailsText);
                }
                catch (Exception ex)
                {
                    await Dialogs.ShowWindowMessageBox(owner, Resources.Msg_Error, ex.Message, MessaboxType.Error);
                }
            }
        }

        internal void OnCloseButtonClick(Window owner)
        {
            // Only closes the owner window; nothing is saved or returned.
            owner.Close();
        }

        /// <summary>
        /// Assigned once in the constructor and read by both DetailsText and the save handler.
        /// </summary>
        private readonly string _detailsText;
    }
}
