/*
 * Avalonia window whose constructor only builds the layout declared in its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using System.IO.Compression;
using UapkiNet;

namespace UapkiClient.Views;

public partial class SaveCsrWindow : Window
{
    public SaveCsrWindow()
    {
        InitializeComponent();
    }
}
