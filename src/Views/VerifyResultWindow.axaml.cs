/*
 * Routes double-taps on the signatures grid to the bound view model's view action, the same
 * handler its view button uses.
 */
using UapkiClient.ViewModels;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace UapkiClient.Views {
    public partial class VerifyResultWindow : Window {

        public VerifyResultWindow() {
            InitializeComponent();

            var sigsDataGrid = this.FindControl<DataGrid>("SigsDataGrid");
            // The grid is found by name after InitializeComponent; if none matches, double-taps
            // are simply not handled.
            if (sigsDataGrid != null) {
                sigsDataGrid.DoubleTapped += OnDoubleClick;
            }
        }

        private void OnDoubleClick(object? sender, RoutedEventArgs e) {
            // The type is checked on each tap, so a tap does nothing while the DataContext is
            // unset or another type.
            if (this.DataContext is VerifyResultViewModel vm) {
                vm.OnViewButtonClick(this);
            }
        }

    }
}
