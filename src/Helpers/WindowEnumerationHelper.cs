using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using SymeRio.Models;

namespace SymeRio.Helpers;

public static class WindowEnumerationHelper
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int DWMWA_CLOAKED = 14;

    private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr data);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr data);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextLength(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hwnd, int index);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out int value, int size);

    /// <summary>
    /// The visible, titled top-level windows of other processes, front to back. Tool windows and
    /// cloaked windows (such as apps on another virtual desktop) are left out.
    /// </summary>
    public static List<WindowInfo> GetWindows()
    {
        var windows = new List<WindowInfo>();
        var ownProcessId = (uint)Environment.ProcessId;

        EnumWindows((hwnd, data) =>
        {
            var length = GetWindowTextLength(hwnd);
            GetWindowThreadProcessId(hwnd, out var processId);
            DwmGetWindowAttribute(hwnd, DWMWA_CLOAKED, out var cloaked, sizeof(int));

            if (!IsWindowVisible(hwnd) || length == 0 || processId == ownProcessId || cloaked != 0
                || (GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) != 0)
                return true;

            var title = new StringBuilder(length + 1);
            GetWindowText(hwnd, title, title.Capacity);
            GetWindowRect(hwnd, out var rect);

            windows.Add(new WindowInfo
            {
                Hwnd = hwnd,
                Title = title.ToString(),
                WindowRectDpiAware = rect.ToRect(),
                WindowRectDpiIndependent = WindowHelper.GetWindowBoundsDpiIndependent(hwnd),
                Icon = IconHelper.GetWindowIcon(hwnd)?.Source as BitmapSource
            });
            return true;
        }, IntPtr.Zero);

        return windows;
    }
}
