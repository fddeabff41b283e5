/*
 * Avalonia window code-behind whose only logic is loading its markup layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using UapkiClient.ViewModels;

namespace UapkiClient.Views;

public partial class ChangePasswordWindow : Window
{
    /// <summary>
    /// Without this call, controls declared in the markup are never created.
    /// </summary>
    public ChangePasswordWindow() => InitializeComponent();
}
