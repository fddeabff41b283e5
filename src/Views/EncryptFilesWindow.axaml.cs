/*
 * Lets files be dropped onto the window: handlers registered in the constructor check each drag
 * for file data, show a copy effect and put the dropped files into DragDropContent.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace UapkiClient.Views;

public partial class EncryptFilesWindow : Window
{
    public EncryptFilesWindow()
    {
        InitializeComponent();
        
        // Добавляем обработчики drag-and-drop программно где нужно
        AddHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
        AddHandler(DragDrop.DropEvent, OnDrop);
    }
    
    private void OnDragEnter(object? sender, RoutedEventArgs e)
    {
        // Only drags that carry file data get the copy effect and are marked handled.
        if (e is DragEventArgs drag && drag.DataTransfer.Contains(DataFormat.File))
        {
            drag.DragEffects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }
    
    private void OnDragLeave(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }
    
    private void OnDrop(object? sender, RoutedEventArgs e)
    {
        if (e is DragEventArgs drag && drag.DataTransfer.Contains(DataFormat.File))
        {
            var files = drag.DataTransfer.TryGetFiles();
            
            DragDropContent.Content = files;
            DragDropContent.Content = null;
        }
        // Every drop is marked handled, even one with no files.
        e.Handled = true;
    }
}
