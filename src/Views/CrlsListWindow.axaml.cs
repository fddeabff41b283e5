/*
 * Code-behind for a window with a DataGrid that forwards user gestures to its view model and
 * accepts dropped files. Double-tapping the grid calls the view model's view action with this
 * window as argument. Window-level drag handlers show a copy effect for file drags and pass the
 * dropped files to DragDropContent.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System.Linq;
using UapkiClient.ViewModels;

namespace UapkiClient.Views;

public partial class CrlsListWindow : Window
{
    public CrlsListWindow()
    {
        InitializeComponent();
        var dataGrid = this.FindControl<DataGrid>("CrlsDataGrid");
        // FindControl returns null when no control has this name; the double-tap handler is then
        // simply not attached.
        if (dataGrid != null)
        {
            dataGrid.DoubleTapped += OnDoubleClick;
        }
        AddHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave); 
        AddHandler(DragDrop.DropEvent, OnDrop);
    }

    private void OnDoubleClick(object? sender, RoutedEventArgs e)
    {
        // Does nothing when DataContext is not a CrlsListViewModel.
        if (DataContext is CrlsListViewModel vm)
        {
            vm.OnViewButtonClick(this);
        }
    }

    private void OnDragEnter(object? sender, RoutedEventArgs e)
    {
        // Drags without files are left unhandled and get no copy effect.
        if (e is DragEventArgs de && de.DataTransfer.Contains(DataFormat.File))
        {
            de.DragEffects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }

    private void OnDragLeave(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void OnDrop(object? sender, RoutedEventArgs e)
    {
        if (e is DragEventArgs de)
        {
            if (de.DataTransfer.Contains(DataFormat.File))
            {
                var files = de.DataTransfer.TryGetFiles();
                DragDropContent.Content = files;
                DragDropContent.Content = null;
            }
        }
        e.Handled = true;
    }
}
