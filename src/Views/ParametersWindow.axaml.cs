/*
 * Code-behind for an Avalonia window whose content is defined in its AXAML markup.
 */
using Avalonia.Controls;

namespace UapkiClient.Views;

public partial class ParametersWindow : Window
{
    public ParametersWindow()
    {
        // Loads the markup-defined controls, so it must run before they are used.
        InitializeComponent();
    }
}
