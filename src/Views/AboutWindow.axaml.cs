using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace UapkiClient.Views;

/// <summary>
/// Окно «О системе»: имя системы, версия, информация о том,
/// когда и чью экспертизу получила библиотека UAPKI.
/// </summary>
public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        // Loads the XAML; the caller must set DataContext to an AboutViewModel for bindings.
        InitializeComponent();
    }
}
