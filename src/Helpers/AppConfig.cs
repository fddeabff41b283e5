/*
 * Application settings read from app.json: the update info and CA bundle locations, and CMP
 * servers that are merged with the user's list.
 */
using System.Collections.Generic;

namespace UapkiClient.Helpers
{
    internal class AppConfig
    {
        public string UpdateInfo { get; set; }
            = "https://updates.example/download/uapki-client/latest-version.json";
        public string CaCerts { get; set; }
            = "https://czo.gov.ua/download/certificates/CACertificates.p7b";
        public List<string> CmpServers { get; set; } = [];
    }
}
