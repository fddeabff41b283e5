/*
 * Lets the user drag the window by pressing and moving the pointer, and runs a loop that awaits
 * UpdateChecker.ShowUpdatePrompt every half second until the window closes. The pointer handlers
 * share the press flag and start point, and the Closing handler cancels the token that ends the
 * loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using UapkiClient.Helpers;

namespace UapkiClient.Views;

public partial class MainWindow : Window
{
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;
    private CancellationTokenSource _updateCheckCts;

    [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("Subscribes OnLoaded (which calls trimming-unsafe code)")]
    public MainWindow()
    {
        InitializeComponent();

        _updateCheckCts = new CancellationTokenSource();

        // The task is not awaited, so the loop keeps running after the constructor returns and
        // stops only when the token is cancelled on Closing.
        MonitorUpdateCheckAsync(_updateCheckCts.Token);

        Closing += ((_, _) =>
        {
            // The null checks are needed because the field is set to null after the first close.
            _updateCheckCts?.Cancel();
            _updateCheckCts?.Dispose();
            _updateCheckCts = null;
        });
    }

    void InputElement_OnPointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;
        var currentPoint = e.GetCurrentPoint(this);
        // The window moves by the pointer's offset from the press point: pressing at x=10 and
        // moving to x=25 moves the window 15 pixels right.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }

    void InputElement_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Pressing while maximized or full screen never sets the flag, so those windows are not
        // moved.
        if (WindowState is WindowState.Maximized or WindowState.FullScreen) return;
        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void InputElement_OnPointerReleased(object sender, PointerReleasedEventArgs e)
        => _mouseDownForWindowMoving = false;

    private async Task MonitorUpdateCheckAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // On cancellation the delay throws OperationCanceledException, and the catch below
                // ends the loop.
                await Task.Delay(500, cancellationToken);

                await UpdateChecker.ShowUpdatePrompt(this);
            }
        }
        catch (OperationCanceledException)
        {
            // Task was cancelled - normal behavior
            return;
        }
    }
}
