using System.Runtime.InteropServices;
using Forms = System.Windows.Forms;

namespace SymeRio.Helpers;

public static class DpiHelper
{
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private const int MDT_EFFECTIVE_DPI = 0;

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(System.Drawing.Point point, uint flags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// The screen's scale factor: 1.0 at 96 DPI (100 %), 1.5 at 144 DPI (150 %).
    /// </summary>
    public static double GetDpiScale(Forms.Screen screen)
    {
        var monitor = MonitorFromPoint(screen.Bounds.Location, MONITOR_DEFAULTTONEAREST);
        GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out var dpiX, out _);
        return dpiX / 96.0;
    }
}
