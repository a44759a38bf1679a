using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SymeRio.Helpers.WinApi;

/// <summary>
/// Low-level keyboard and mouse hooks. The callback must be kept alive by the caller for as long
/// as the hook is set.
/// </summary>
public static class LowLevelHookApi
{
    public const int WH_KEYBOARD_LL = 13;
    public const int WH_MOUSE_LL = 14;
    public const int WM_KEYDOWN = 0x0100;
    public const int VK_ESCAPE = 0x1B;

    public delegate IntPtr LowLevelHookProc(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// The delegates are kept here so the garbage collector never frees a callback in use.
    /// </summary>
    private static readonly Dictionary<IntPtr, LowLevelHookProc> _callbacks = new();

    public static IntPtr SetHook(int idHook, LowLevelHookProc proc)
    {
        using var module = Process.GetCurrentProcess().MainModule!;
        var hookId = SetWindowsHookEx(idHook, proc, GetModuleHandle(module.ModuleName), 0);
        lock (_callbacks)
            _callbacks[hookId] = proc;
        return hookId;
    }

    public static bool UnhookWindowsHookEx(IntPtr hhk)
    {
        lock (_callbacks)
            _callbacks.Remove(hhk);
        return UnhookWindowsHookExNative(hhk);
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelHookProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
    private static extern bool UnhookWindowsHookExNative(IntPtr hhk);

    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr GetModuleHandle(string lpModuleName);
}
