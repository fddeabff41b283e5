/*
 * An Avalonia window whose constructor only loads its layout from the paired markup file.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;

namespace UapkiClient.Views;

public partial class MessageBoxYesNoWindow : Window
{
    public MessageBoxYesNoWindow()
    {
        InitializeComponent();
    }
}
