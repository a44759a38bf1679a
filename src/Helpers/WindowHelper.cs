using System.Runtime.InteropServices;
using System.Windows.Interop;
using SymeRio.Helpers.WinApi;

namespace SymeRio.Helpers;

/// <summary>
/// Window handles and bounds. "DPI independent" bounds are in physical screen pixels, as
/// Forms.Screen.Bounds and Forms.Cursor.Position give them.
/// </summary>
public static class WindowHelper
{
    private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
    private const uint WDA_EXCLUDEFROMCAPTURE = 0x11;

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out RECT value, int size);

    [DllImport("user32.dll")]
    private static extern bool SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);

    /// <summary>
    /// Zero until the window's handle has been created (at Show).
    /// </summary>
    public static IntPtr GetWindowHandle(this Window window) => new WindowInteropHelper(window).Handle;

    /// <summary>
    /// Keeps the window out of screen captures (Windows 10 2004 and later).
    /// </summary>
    public static void PreventWindowFromBeingRecorded(Window window)
    {
        SetWindowDisplayAffinity(window.GetWindowHandle(), WDA_EXCLUDEFROMCAPTURE);
    }

    /// <summary>
    /// Centres the window at the bottom of the primary work area once it is loaded, when its size
    /// is known.
    /// </summary>
    public static void AlignWindowToBottomCenter(Window window)
    {
        window.Loaded += (sender, e) =>
        {
            var workArea = SystemParameters.WorkArea;
            window.Left = workArea.Left + (workArea.Width - window.ActualWidth) / 2;
            window.Top = workArea.Bottom - window.ActualHeight;
        };
    }

    /// <summary>
    /// The visible frame of the window (without the invisible resize borders), or Rect.Empty when
    /// it cannot be read.
    /// </summary>
    public static Rect GetWindowBoundsDpiIndependent(IntPtr hwnd)
    {
        if (DwmGetWindowAttribute(hwnd, DWMWA_EXTENDED_FRAME_BOUNDS, out var rect, Marshal.SizeOf<RECT>()) != 0)
            return Rect.Empty;

        return rect.ToRect();
    }

    public static void SetWindowBoundsDpiIndependent(IntPtr hwnd, Rect bounds)
    {
        Win32Helper.SetWindowPos(hwnd, IntPtr.Zero, (int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height,
            SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_NOACTIVATE);
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct RECT
{
    public int Left, Top, Right, Bottom;

    public Rect ToRect() => new(Left, Top, Right - Left, Bottom - Top);
}
