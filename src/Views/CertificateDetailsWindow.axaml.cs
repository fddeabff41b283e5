using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace UapkiClient.Views
{
    /// <summary>
    /// Layout and bindings come from the matching XAML file; no view model is set here.
    /// </summary>
    public class CertificateDetailsWindow : Window
    {
        public CertificateDetailsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loading happens only when generatedCode is true; passing false leaves the window empty.
        /// </summary>
        public void InitializeComponent(bool generatedCode = true)
        {
            if (generatedCode)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
