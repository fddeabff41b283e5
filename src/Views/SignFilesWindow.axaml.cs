/*
 * Window that accepts files dragged onto it; the constructor hooks drag-enter, drag-leave and
 * drop, which offer a copy only for file data and mark the events handled.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Linq;

namespace UapkiClient.Views;

public partial class SignFilesWindow : Window
{
    public SignFilesWindow()
    {
        InitializeComponent();

        // Added on the window itself, so drag events bubbling up from child controls also reach
        // these handlers.
        AddHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
        AddHandler(DragDrop.DropEvent, OnDrop);
    }

    private void OnDragEnter(object? sender, RoutedEventArgs e)
    {
        // Non-file data leaves the event unhandled and its effects unchanged.
        if (e is DragEventArgs dragEventArgs
            && dragEventArgs.DataTransfer.Contains(DataFormat.File))
        {
            dragEventArgs.DragEffects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }

    private void OnDragLeave(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void OnDrop(object? sender, RoutedEventArgs e)
    {
        if (e is DragEventArgs dragEventArgs
            && dragEventArgs.DataTransfer.Contains(DataFormat.File))
        {
            DragDropContent.Content = dragEventArgs.DataTransfer.TryGetFiles();
            DragDropContent.Content = null;
        }

        // Set even when no files arrived, stopping further bubbling.
        e.Handled = true;
    }
}
