/*
 * Code-behind for a certificate list window that connects the "CertsDataGrid" grid to a
 * CertsListViewModel and, when that view model sets AllowDragDrop, accepts dropped files. Grid
 * selection changes are copied into the view model's SelectedCertificates, with a flag that blocks
 * re-entry during the copy. A double-tap calls the view model's view action, and dropped file
 * lists pass through DragDropContent.
 */
using System;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Utilities;
using UapkiClient.ViewModels;
using static UapkiNet.Uapki;


namespace UapkiClient.Views {
    public partial class CertsListWindow : Window {
        /// <summary>
        /// True only while SelectedCertificates is being assigned, so any selection event raised
        /// during that assignment is ignored.
        /// </summary>
        private bool _updatingSelection = false;
        public CertsListWindow() {
            InitializeComponent();

            var grid = this.FindControl<DataGrid>("CertsDataGrid");
            // Without the grid, no handlers are attached at all, including drag and drop and the
            // DataContextChanged hook.
            if (grid == null)
                return;
            grid.SelectionChanged += OnGridSelectionChanged;
            grid.DoubleTapped += OnDoubleClick;

            // Drag & Drop: setup when DataContext confirms AllowDragDrop
            if (DataContext is CertsListViewModel vm && vm.AllowDragDrop)
                SetupDragDrop();

            // Handle DataContext set after InitializeComponent (common Avalonia pattern)
            DataContextChanged += (_, _) => {
                // Runs on each DataContext change that yields a view model with AllowDragDrop set.
                if (DataContext is CertsListViewModel vm && vm.AllowDragDrop)
                    SetupDragDrop();
            };
        }

        private void SetupDragDrop() {
            AddHandler(DragDrop.DragEnterEvent, OnDragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        private void OnDragEnter(object sender, RoutedEventArgs e) {
            if (e is DragEventArgs dragEvt) {
                // Only file data gets the Copy effect and is marked handled; other drag data keeps
                // its default effects.
                if (dragEvt.DataTransfer.Contains(DataFormat.File)) {
                    dragEvt.DragEffects = DragDropEffects.Copy;
                    e.Handled = true;
                }
            }
        }

        private void OnDragLeave(object sender, RoutedEventArgs e) {
            e.Handled = true;
        }

        private void OnDrop(object sender, RoutedEventArgs e) {
            if (e is DragEventArgs dragEvt) {
                if (dragEvt.DataTransfer.Contains(DataFormat.File)) {
                    // The file list is handed over and then cleared at once, so a later drop of
                    // the same files still changes the content.
                    DragDropContent.Content = dragEvt.DataTransfer.TryGetFiles();
                    DragDropContent.Content = null; // let DragDropContent get refreshed
                }
            }
            // Marked handled even when the drop carried no files.
            e.Handled = true;
        }

        private void OnGridSelectionChanged(object? sender, SelectionChangedEventArgs e) {
            if (_updatingSelection) return;
            if (DataContext is not CertsListViewModel vm) return;
            if (sender is not DataGrid grid) return;

            _updatingSelection = true;
            try {
                // Update ViewModel programmatically
                var selected = grid.SelectedItems.OfType<CertificateShortInfo>().ToList();
                // With no rows selected, an empty collection is assigned rather than null.
                vm.SelectedCertificates = selected.Count > 0
                    ? [.. selected]
                    : [];
            }
            finally {
                // Reset in finally so an exception from the setter does not leave later selection
                // events ignored.
                _updatingSelection = false;
            }
        }

        private void OnDoubleClick(object? sender, RoutedEventArgs e) {
            // Without a CertsListViewModel context, a double-tap does nothing.
            if (DataContext is CertsListViewModel vm) {
                vm.OnViewButtonClick(this);
            }
        }
    }
}
