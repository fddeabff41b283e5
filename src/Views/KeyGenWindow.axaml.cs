using Avalonia.Controls;

namespace UapkiClient.Views;

public partial class KeyGenWindow : Window
{
    public KeyGenWindow()
    {
        // Loads the controls and layout declared in the window's paired markup file.
        InitializeComponent();
    }
}
