/*
 * Avalonia window that only loads its XAML-defined layout when constructed.
 */
using Avalonia.Controls;
using UapkiClient.ViewModels;

namespace UapkiClient.Views;

public partial class CrlDetailsWindow : Window
{
    public CrlDetailsWindow()
    {
        // Builds the controls declared in this window's XAML markup.
        InitializeComponent();
    }
}
