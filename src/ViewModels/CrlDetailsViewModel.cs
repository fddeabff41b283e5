/*
 * Builds a read-only view of one CRL. The constructor fetches its full details by CrlId, turns the
 * header fields into label/value rows and wraps every revoked certificate entry in a display
 * object. Typing into SearchString narrows the revoked list by replacing FilteredRevokedCerts with
 * a new collection. That collection is built from _allRevokedCerts, which stays intact for later
 * searches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using UapkiClient;
using UapkiClient.Views;
using UapkiNet;
using static UapkiNet.Uapki;

namespace UapkiClient.ViewModels
{
    public class CrlDetailsViewModel : BaseViewModel
    {
        private readonly ObservableCollection<CrlFieldView> _crlFields;
        /// <summary>
        /// Complete list of revoked entries. Nothing here changes it after construction, so
        /// clearing the search can restore the full list from it.
        /// </summary>
        private readonly List<RevokedCertView> _allRevokedCerts;
        private ObservableCollection<RevokedCertView> _filteredRevokedCerts;
        public string RevokedCertsHeader { get; }
        private string _searchString;

        public CrlDetailsViewModel(CrlInfo crlInfo)
        {
            _searchString = "";

            var fullInfo = Uapki.GetCrlInfo(crlInfo.CrlId, true);

            _crlFields = new ObservableCollection<CrlFieldView>();
            _crlFields.Add(new CrlFieldView(Resources.Issuer, fullInfo.Issuer.AsString));
            _crlFields.Add(new CrlFieldView(Resources.IssuerKeyId, fullInfo.AuthorityKeyId));
            _crlFields.Add(new CrlFieldView(Resources.NotBefore, fullInfo.ThisUpdate.ToString("dd.MM.yyyy HH:mm:ss") + " UTC"));
            _crlFields.Add(new CrlFieldView(Resources.NotAfter, fullInfo.NextUpdate.ToString("dd.MM.yyyy HH:mm:ss") + " UTC"));
            _crlFields.Add(new CrlFieldView(Resources.SerialNumber, fullInfo.CrlNumberRaw));

            // The delta indicator and freshest-CRL rows are added only when present, so a CRL
            // without these values shows just the five fixed rows.
            if (fullInfo.DeltaCrlIndicatorRaw != null)
            {
                _crlFields.Add(new CrlFieldView(Resources.Crls_ColDelta, fullInfo.DeltaCrlIndicatorRaw));
            }
            if (fullInfo.FreshestCRL is not null && fullInfo.FreshestCRL.Count > 0)
            {
                _crlFields.Add(new CrlFieldView(Resources.FreshestCRL, string.Join(", ", fullInfo.FreshestCRL)));
            }

            // A null RevokedCerts becomes an empty list, so filtering and the initial collection
            // never work on null.
            _allRevokedCerts = fullInfo.RevokedCerts != null
                ? fullInfo.RevokedCerts.Select(r => new RevokedCertView(r)).ToList()
                : new List<RevokedCertView>();
            _filteredRevokedCerts = new ObservableCollection<RevokedCertView>(_allRevokedCerts);

            // The header count comes from CountRevokedCerts, not from the number of entries built
            // into the list.
            RevokedCertsHeader = string.Format(Resources.Crl_RevokedCertsHeader, fullInfo.CountRevokedCerts);
        }

        public ObservableCollection<CrlFieldView> CrlFields => _crlFields;

        public string SearchString
        {
            get => _searchString;
            set
            {
                // Filtering runs only when the text actually changes, because SetProperty reports
                // whether it stored a new value.
                if (SetProperty(ref _searchString, value))
                    ApplyFilter();
            }
        }

        public ObservableCollection<RevokedCertView> FilteredRevokedCerts
        {
            get => _filteredRevokedCerts;
            private set => SetProperty(ref _filteredRevokedCerts, value);
        }

        private void ApplyFilter()
        {
            // Empty or whitespace-only input shows every entry. Otherwise matching is a
            // case-insensitive substring test on UserCertificateRaw, so searching "0a1b" keeps an
            // entry whose raw value is "000A1B2C".
            if (string.IsNullOrWhiteSpace(_searchString))
            {
                FilteredRevokedCerts = new ObservableCollection<RevokedCertView>(_allRevokedCerts);
                return;
            }

            var filtered = _allRevokedCerts.Where(r =>
                r.UserCertificateRaw.Contains(_searchString, StringComparison.OrdinalIgnoreCase));
            FilteredRevokedCerts = new ObservableCollection<RevokedCertView>(filtered);
        }

        internal void OnCloseButtonClick(Window owner)
        {
            owner.Close();
        }

        public class CrlFieldView
        {
            public string Field { get; }
            public string Value { get; }

            public CrlFieldView(string field, string value)
            {
                Field = field;
                Value = value;
            }
        }

        public class RevokedCertView
        {
            public string UserCertificateRaw { get; }
            public string RevocationDateDisplay { get; }
            public string CrlReasonRaw { get; }

            public RevokedCertView(RevokedCertInfo revokedCert)
            {
                UserCertificateRaw = revokedCert.UserCertificateRaw;
                // Dates use day.month.year with a 24-hour clock and a literal UTC suffix, the same
                // format as the CRL field rows.
                RevocationDateDisplay = revokedCert.RevocationDate.ToString("dd.MM.yyyy HH:mm:ss") + " UTC";
                CrlReasonRaw = revokedCert.CrlReasonRaw;
            }
        }
    }
}
