/*
 * Data holder for a monitor's handle, name and geometry as WPF Size and Rect values. Its text form
 * is the device name.
 */
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace SymeRio.Models;

public class MonitorInfo
{
    public IntPtr Hmon { get; set; }
    public string DeviceName { get; set; }
    public bool IsPrimary { get; set; }
    public Size ScreenSize { get; set; }
    public Rect MonitorArea { get; set; }
    public Rect WorkArea { get; set; }
    public override string ToString() => DeviceName;
}
