/*
 * Code-behind for a window whose content comes from its XAML markup.
 */
using Avalonia.Controls;

namespace UapkiClient.Views
{
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            // Builds the window's controls from the paired XAML before showing.
            InitializeComponent(true);
        }
    }
}
