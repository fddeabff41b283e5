/*
 * Shows the application's modal dialogs: opening a storage, plain and yes/no message boxes, and
 * picking certificates. Each method builds the dialog's view model and then takes one of two
 * paths. With an owner window, the dialog is shown modally over that owner, copies its Topmost
 * flag, and returns whatever the window closes with. Without an owner, the window is created and
 * shown on the Avalonia UI thread, centered on screen and kept topmost. The method then awaits the
 * window's Closed event and reads the result from the view model's dialogResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UapkiClient.ViewModels;
using UapkiClient.Views;
using static UapkiNet.Uapki;

namespace UapkiClient.Helpers;

internal static class Dialogs {

    /// <summary>
    /// Resolves to true only if the storage dialog reports success; rw and genkey are only passed
    /// on to OpenStorageViewModel.
    /// </summary>
    internal static async Task<bool> ShowWindowOpenStorage(Avalonia.Controls.Window owner, bool rw = false, bool genkey = false) {
        var vm = new OpenStorageViewModel(rw, genkey);
        bool dlgResult;
        if (owner != null) {
            var window = new OpenStorageWindow {
                DataContext = vm,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                Topmost = owner.Topmost
            };
            // In the owner path, the value comes from what the window closes with, not from
            // vm.dialogResult, so the window must close with a bool for this branch.
            dlgResult = await window.ShowDialog<bool>(owner);
        } else {
            // InvokeAsync runs the window creation and display on the UI thread, so this branch
            // also works when no window exists yet to own the dialog.
            dlgResult = await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
                TaskCompletionSource tcs = new();
                var window = new OpenStorageWindow {
                    DataContext = vm,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen,
                    Topmost = true
                };
                window.Show();
                // The completion source turns the non-modal Show into something awaitable: the
                // lambda resumes only after the window has closed.
                window.Closed += (_, _) => { tcs.SetResult(); };
                await tcs.Task;
                // If the window closed without setting dialogResult, the null is treated as false.
                return vm.dialogResult != null && (bool)vm.dialogResult;
            });
        }
        return dlgResult;
    }

    /// <summary>
    /// Returns no value; the task completes once the user dismisses the box. mbType only configures
    /// the view model.
    /// </summary>
    internal static async Task ShowWindowMessageBox(Avalonia.Controls.Window owner, string header, string message, MessaboxType mbType) {
        var vm = new MessageBoxViewModel(header, message, mbType);
        if (owner != null) {
            var window = new MessageBoxWindow {
                DataContext = vm,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                Topmost = owner.Topmost
            };
            await window.ShowDialog(owner);
        } else {
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
                TaskCompletionSource tcs = new();
                var window = new MessageBoxWindow {
                    DataContext = vm,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen,
                    Topmost = true
                };
                window.Show();
                window.Closed += (_, _) => { tcs.SetResult(); };
                await tcs.Task;
            });
        }
    }

    /// <summary>
    /// Follows the same pattern as ShowWindowOpenStorage, but with a yes/no view model and window.
    /// </summary>
    internal static async Task<bool> ShowWindowMessageBoxYesNo(Avalonia.Controls.Window owner, string header, string message) {
        var vm = new MessageBoxYesNoViewModel(header, message);
        bool dlgResult;
        if (owner != null) {
            var window = new MessageBoxYesNoWindow {
                DataContext = vm,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                Topmost = owner.Topmost
            };
            dlgResult = await window.ShowDialog<bool>(owner);
        } else {
            dlgResult = await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
                TaskCompletionSource tcs = new();
                var window = new MessageBoxYesNoWindow {
                    DataContext = vm,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen,
                    Topmost = true
                };
                window.Show();
                window.Closed += (_, _) => { tcs.SetResult(); };
                await tcs.Task;
                // A null dialogResult counts as "no", the same rule used for the storage dialog.
                return vm.dialogResult == null ? false : (bool)vm.dialogResult;
            });
        }
        return dlgResult;
    }

    /// <summary>
    /// Passes the caption, candidate list and multiSelect flag to the view model, which decides how
    /// many certificates can be chosen.
    /// </summary>
    internal static async Task<List<CertificateShortInfo>> ShowWindowSelectCerts(
        Avalonia.Controls.Window owner,
        List<CertificateShortInfo> certs,
        string caption,
        bool multiSelect
    ) {
        var vm = new CertsListViewModel(caption, certs, multiSelect);
        List<CertificateShortInfo> dlgResult;
        if (owner != null) {
            var window = new CertsListWindow {
                DataContext = vm,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                Topmost = owner.Topmost
            };
            dlgResult = await window.ShowDialog<List<CertificateShortInfo>>(owner);
        } else {
            dlgResult = await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
                TaskCompletionSource tcs = new();
                var window = new CertsListWindow {
                    DataContext = vm,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen,
                    Topmost = true
                };
                window.Show();
                window.Closed += (_, _) => { tcs.SetResult(); };
                await tcs.Task;
                // Casting a null dialogResult yields null, so callers of the ownerless path can
                // receive null rather than an empty list.
                return (List<CertificateShortInfo>)vm.dialogResult;
            });
        }
        return dlgResult;
    }

}
