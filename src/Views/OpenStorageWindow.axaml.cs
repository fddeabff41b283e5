/*
 * Window code-behind that gives the password box keyboard focus once it appears.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace UapkiClient.Views;

public partial class OpenStorageWindow : Window
{
    public OpenStorageWindow()
    {
        InitializeComponent();

        var tbPassword = this.FindControl<TextBox>("tbPassword");
        if (tbPassword != null)
        {
            // Focus is requested only after the box joins the visual tree, not during
            // construction.
            tbPassword.AttachedToVisualTree += (s, e) =>
            {
                tbPassword.Focus();
            };
        }
    }
}
