using System.Runtime.InteropServices;
using SymeRio.Enums;

namespace SymeRio.Helpers;

/// <summary>
/// System-wide hot keys, registered on a window whose hook receives WM_HOTKEY with the HotKey
/// value as wParam.
/// </summary>
public static class HotKeyHelper
{
    public const int WM_HOTKEY = 0x0312;

    public static bool IsValidHotKey(IntPtr wParam) => Enum.IsDefined(typeof(HotKey), (int)wParam);

    /// <summary>
    /// ModifierKeys has the same bit values as the MOD_ flags of the Win32 call. Returns false
    /// when another program holds the combination.
    /// </summary>
    public static bool RegisterHotKey(IntPtr hwnd, HotKey hotKey, ModifierKeys modifiers, Key key) =>
        RegisterHotKey(hwnd, (int)hotKey, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));

    public static bool UnregisterHotKey(IntPtr hwnd, HotKey hotKey) => UnregisterHotKey(hwnd, (int)hotKey);

    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
