/*
 * Caches one window per type in a static dictionary, creating and styling it on the first request
 * and dropping the entry when it closes, so a later request builds a fresh one. ShowWindow goes
 * through CreateWindow, can place the window at its opener's corner and hide the others, and
 * records the window as the last one shown. ShowLastWindow brings that window back unless an
 * overlay is open. Windows with a standard style get a custom chrome, system command bindings and
 * rounded corners. Every window can be dragged with the mouse, and Alt+F4 is swallowed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using SymeRio.Helpers;
using SymeRio.Helpers.WinApi;

namespace SymeRio.Managers;

public class WindowManager
{
    private static readonly Dictionary<Type, Window> _instances = new Dictionary<Type, Window>();
    private static Window? _lastShownWindow;

    public static T CreateWindow<T>() where T : Window
    {
        var windowType = typeof(T);
        if (!typeof(Window).IsAssignableFrom(windowType))
        {
            throw new ArgumentException("The windowType must derive from BaseWindow.", nameof(windowType));
        }

        Window windowInstance;

        // A cached window is returned as it is, hidden or shown, and is not customised a second
        // time.
        if (_instances.ContainsKey(windowType))
        {
            windowInstance = _instances[windowType];
        }
        else
        {
            windowInstance = (Window)Activator.CreateInstance(windowType, true);
            CustomizeWindow(windowInstance);
            // Subscribed once, at creation; the handler removes the entry, so a closed window,
            // which WPF can't show again, is not handed out again.
            windowInstance.Closed += HandleWindowClose;
            _instances[windowType] = windowInstance;
        }

        return (T)windowInstance;
    }

    /// <summary>
    /// With activateOwnerWhenClosed, the opener is activated when the shown window closes.
    /// </summary>
    public static T ShowWindow<T>(Window opener = null, bool? hideOtherWindows = false, bool activateOwnerWhenClosed = false) where T : Window
    {
        var windowType = typeof(T);
        if (!typeof(Window).IsAssignableFrom(windowType))
        {
            throw new ArgumentException("The windowType must derive from BaseWindow.", nameof(windowType));
        }

        var windowInstance = CreateWindow<T>();



        if (opener != null)
        {
            // Only the top-left corner is copied, so the new window opens aligned with the opener,
            // not centred over it.
            windowInstance.Left = opener.Left;
            windowInstance.Top = opener.Top;

            if (activateOwnerWhenClosed)
            {
                // This handler is added on every call that sets the flag, so showing a cached
                // window several times stacks handlers, one activation of the opener for each.
                windowInstance.Closed += (sender, e) => opener.Activate();
            }
        }

        // Only true hides; null and false both skip. This runs before Show, so a cached
        // windowInstance is hidden along with the rest and then shown again.
        if (hideOtherWindows == true)
        {
            HideAllWindows();
        }

        // Read by ShowLastWindow.
        _lastShownWindow = windowInstance;
        windowInstance.Show();
        windowInstance.Activate();
        return windowInstance;
    }

    private static void HandleWindowClose(object sender, EventArgs e)
    {
        if (sender is Window closedWindow)
        {
            // The entry is removed by runtime type, which matches the typeof(T) key only when T
            // was the window's exact class.
            _instances.Remove(closedWindow.GetType());
        }
    }

    /// <summary>
    /// Returns null when no instance of that type is cached.
    /// </summary>
    public static Window GetWindow<T>() where T : Window
    {
        var windowType = typeof(T);

        if (_instances.ContainsKey(windowType))
        {
            return _instances[windowType];
        }


        return null;
    }

    public static Window HideWindow<T>() where T : Window
    {
        var windowType = typeof(T);

        if (_instances.ContainsKey(windowType))
        {
            _instances[windowType].Hide();
            // The hidden window stays cached, so GetWindow and ShowLastWindow still find it.
            return _instances[windowType];
        }

        return null;
    }

    public static void HideAllWindows()
    {
        // Hiding leaves the entries in the dictionary, so the windows can be brought back later.
        foreach (var kvp in _instances)
        {
            kvp.Value.Hide();
        }
    }

    public static void ShowLastWindow()
    {
        // No window is brought back while an overlay is open.
        if (OverlayWindowManager.IsOpen)
        {
            return;
        }

        if (_instances.Count > 0)
        {
            // The last shown window, or, once it has closed, whichever cached entry enumerates last.
            var window = _lastShownWindow != null && _instances.ContainsValue(_lastShownWindow) ? _lastShownWindow : _instances.Last().Value;
            window.Show();
            window.Activate();
        }
    }

    private static void CustomizeWindow(Window window)
    {
        var recorderWindow = window as IRecorderWindow;
        var options = recorderWindow?.WindowOptions;

        // Windows with WindowStyle.None skip the chrome, the command bindings and the rounded
        // corners, but still get dragging and the Alt+F4 handling below.
        if (window.WindowStyle != WindowStyle.None)
        {
            SetupWindowChrome(window);
            SetupCommandBindings(window);
            window.Loaded += (sender, args) =>
            {
                // This waits for Loaded, by which time the window has a native handle to pass to
                // DWM.
                var handle = WindowHelper.GetWindowHandle(window);
                DwmHelper.EnableRounderCorners(handle);
            };
        }

        window.MouseDown += (sender, e) => MouseHelper.Drag(sender, e, window);
        window.KeyDown += (sender, e) =>
        {
            // Alt+F4 arrives as Key.System with SystemKey F4, and marking it handled stops that
            // shortcut from closing the window.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        };
    }

    private static void SetupWindowChrome(Window window)
    {
        // The top 34 units act as the title bar for dragging and caption clicks.
        var chrome = new WindowChrome
        {
            CaptionHeight = 34,
            GlassFrameThickness = new Thickness(0) // Disable custom chrome blur/glass effect on a window
        };

        WindowChrome.SetWindowChrome(window, chrome);
    }

    private static void SetupCommandBindings(Window window)
    {
        window.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
            (sender, e) => SystemCommands.MinimizeWindow(window), CommandBinding_CanExecute));
        window.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
            (sender, e) => SystemCommands.MaximizeWindow(window), CommandBinding_CanExecute));
        window.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand,
            (sender, e) => SystemCommands.RestoreWindow(window), CommandBinding_CanExecute));
        window.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
            (sender, e) => SystemCommands.CloseWindow(window), CommandBinding_CanExecute));
    }

    private static void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // All four system commands are enabled, whatever state the window is in.
        e.CanExecute = true;
    }
}

/// <summary>
/// CustomizeWindow reads these options through a soft cast, so a window without this interface
/// yields null options.
/// </summary>
public interface IRecorderWindow
{
    RecorderWindowOptions WindowOptions { get; }
}

public class RecorderWindowOptions
{
    public bool UseCustomChrome { get; set; } = true;

}
