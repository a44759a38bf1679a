/*
 * Data holder for a window: handle, title, DPI-aware and DPI-independent bounds and an optional
 * icon. Its text form is "[handle] (title)".
 */
using System.Windows.Media.Imaging;
using Rect = System.Windows.Rect;

namespace SymeRio.Models;

public class WindowInfo
{
    public IntPtr Hwnd { get; set; }
    public string Title { get; set; }
    public Rect WindowRectDpiAware { get; set; }
    public Rect WindowRectDpiIndependent { get; set; }
    public BitmapSource? Icon { get; set; }

    public override string ToString() => "[" + Hwnd.ToString() + "] (" + Title + ")";
}
