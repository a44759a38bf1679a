/*
 * Keeps at most one overlay window open at a time. While it is open, a low-level keyboard hook is
 * installed, so Escape reaches the overlay whichever window has focus. _instance and
 * _keyboardHookId are shared by ShowOverlayWindow, the hook callback and the close handlers. The
 * hook is removed when the window starts closing, and the instance is cleared once it has closed.
 */
using System.Runtime.InteropServices;
using System.Windows;
using SymeRio.Helpers.WinApi;
using SymeRio.Models.Action;
using SymeRio.Views.Selection;
using static SymeRio.Helpers.WinApi.LowLevelHookApi;

namespace SymeRio.Managers;

public class OverlayWindowManager
{
    private static Window? _instance = null;
    private static IntPtr _keyboardHookId = IntPtr.Zero;

    public static T ShowOverlayWindow<T>(EventHandler<RecordingSourceSelection> onOverlayClosed) where T : Window
    {
        if (_instance != null)
        {
            // A second call returns the open window and ignores the new handler, and the cast
            // throws if the open window is of another type.
            return (T)_instance;
        }

        _instance = (Window)Activator.CreateInstance(typeof(T), true);

        if (_instance == null)
        {
            throw new InvalidOperationException("Could not create instance of overlay window.");
        }

        if (_instance is ISelectOverlayWindow selectOverlayWindow)
        {
            selectOverlayWindow.OnOverlayClosed += onOverlayClosed;
        }

        // The hook is released in Closing, which runs before Closed clears _instance.
        _keyboardHookId = LowLevelHookApi.SetHook(WH_KEYBOARD_LL, KeyboardHookCallback);
        _instance.Closing += (sender, e) =>
        {
            LowLevelHookApi.UnhookWindowsHookEx(_keyboardHookId);
        };

        _instance.Closed += (sender, e) =>
        {
            _instance = null;
        };

        _instance.ShowInTaskbar = false;
        _instance.Show();
        _instance.Activate();
        return (T)_instance;
    }

    private static IntPtr KeyboardHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0 && (int)wParam == WM_KEYDOWN)
        {
            int vkCode = Marshal.ReadInt32(lParam);
            if (vkCode == VK_ESCAPE && _instance != null)
            {
                // The cast assumes the open overlay implements ISelectOverlayWindow.
                var selectOverlayWindow = (ISelectOverlayWindow)_instance;
                selectOverlayWindow.HandleEscapePressed();
            }
        }

        // Every event, Escape included, is still passed on to the next hook.
        return LowLevelHookApi.CallNextHookEx(_keyboardHookId, nCode, wParam, lParam);
    }

    public static void HideOverlayWindow()
    {
        // Close raises Closing, which removes the keyboard hook.
        _instance?.Close();
        _instance = null;
    }

    public static bool IsOpen => _instance != null;
}
