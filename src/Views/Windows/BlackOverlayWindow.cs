using System.Windows.Interop;
using System.Windows.Media;
using SymeRio.Helpers.WinApi;
using SymeRio.Models.Action;

namespace SymeRio.Views.Windows;

/// <summary>
/// A black window over the owner screen, kept just behind the window being recorded so nothing
/// else on that screen shows around it. At most one is shown.
/// </summary>
public class BlackOverlayWindow : Window
{
    private const int WM_MOUSEACTIVATE = 0x0021;
    private const int MA_NOACTIVATE = 3;

    private static BlackOverlayWindow? _instance;

    private BlackOverlayWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Background = Brushes.Black;
    }

    public static void ShowOverlayBehind(RecordingSourceSelection selection)
    {
        HideOverlay();
        _instance = new BlackOverlayWindow();

        // The handle is made before Show so the window first appears in place, behind the
        // chosen window.
        var handle = new WindowInteropHelper(_instance).EnsureHandle();
        var bounds = selection.OwnerScreen.Bounds;
        Win32Helper.SetWindowPos(handle, selection.SelectedWindowHwnd, bounds.X, bounds.Y, bounds.Width, bounds.Height,
            SetWindowPosFlags.SWP_NOACTIVATE);

        // A click on the black area would otherwise bring it in front of the recorded window.
        HwndSource.FromHwnd(handle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
        {
            handled = msg == WM_MOUSEACTIVATE;
            return handled ? MA_NOACTIVATE : IntPtr.Zero;
        });

        _instance.Show();
    }

    /// <summary>
    /// Safe to call when no overlay is shown.
    /// </summary>
    public static void HideOverlay()
    {
        _instance?.Close();
        _instance = null;
    }
}
