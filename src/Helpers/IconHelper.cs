using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace SymeRio.Helpers;

public static class IconHelper
{
    private const int WM_GETICON = 0x007F;
    private const int ICON_BIG = 1;
    private const int ICON_SMALL2 = 2;
    private const int GCLP_HICON = -14;
    private const int SMTO_ABORTIFHUNG = 0x0002;

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessageTimeout(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, int flags, int timeout, out IntPtr result);

    [DllImport("user32.dll", EntryPoint = "GetClassLongPtrW")]
    private static extern IntPtr GetClassLongPtr(IntPtr hwnd, int index);

    /// <summary>
    /// The window's icon as a 16 x 16 Image (a MenuItem.Icon takes it as is; its Source is the
    /// bitmap), or null when the window has none. A hung window is given 100 ms to answer.
    /// </summary>
    public static Image? GetWindowIcon(IntPtr hwnd)
    {
        SendMessageTimeout(hwnd, WM_GETICON, ICON_BIG, IntPtr.Zero, SMTO_ABORTIFHUNG, 100, out var hIcon);
        if (hIcon == IntPtr.Zero)
            SendMessageTimeout(hwnd, WM_GETICON, ICON_SMALL2, IntPtr.Zero, SMTO_ABORTIFHUNG, 100, out hIcon);
        if (hIcon == IntPtr.Zero)
            hIcon = GetClassLongPtr(hwnd, GCLP_HICON);
        if (hIcon == IntPtr.Zero)
            return null;

        // The icon belongs to the window, so it is copied and not destroyed here.
        var source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        return new Image { Source = source, Width = 16, Height = 16 };
    }
}
