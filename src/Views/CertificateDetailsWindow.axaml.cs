/*
 * Avalonia window whose constructor builds its controls from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace UapkiClient.Views
{
    public partial class CertificateDetailsWindow : Window
    {
        public CertificateDetailsWindow()
        {
            InitializeComponent();
        }

    }
}
