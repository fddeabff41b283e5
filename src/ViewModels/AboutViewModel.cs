/*
 * Formats localized templates with the program version and the library version once, at
 * construction, and closes whatever window the caller passes on exit.
 */
using UapkiClient.Helpers;
using static UapkiNet.Uapki;
using Avalonia.Controls;

namespace UapkiClient.ViewModels {
    public class AboutViewModel {

        internal string Version { get; }
        internal string UapkiVersion { get; }

        public AboutViewModel() {
            Version = string.Format(Resources.About_Version, ProgramVersion.Version);
            UapkiVersion = string.Format(Resources.About_UapkiVersion, UapkiInfo.Version);
        }

        internal void OnExitButtonClick(Window wnd) {
            wnd.Close();
        }
    }
}
