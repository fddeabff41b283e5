/*
 * Avalonia window that only loads its markup-defined controls when constructed.
 */
using Avalonia.Controls;
using UapkiClient.ViewModels;
using UapkiClient.ViewModels.Actions;


namespace UapkiClient.Views;

public partial class KeysWindow : Window
{
    public KeysWindow()
    {
        InitializeComponent();
    }
}
