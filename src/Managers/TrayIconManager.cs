using SymeRio.Views.Windows;
using Forms = System.Windows.Forms;

namespace SymeRio.Managers;

/// <summary>
/// The notification-area icon. Its menu runs the same four commands as App's message hook.
/// </summary>
public static class TrayIconManager
{
    private static Forms.NotifyIcon? _trayIcon;

    public static void CreateTrayIcon()
    {
        var menu = new Forms.ContextMenuStrip();
        menu.Items.Add("Open SymeRio", null, (sender, e) => WindowManager.ShowLastWindow());
        menu.Items.Add("Preferences", null, (sender, e) => WindowManager.ShowWindow<SettingsWindow>());
        menu.Items.Add("About", null, (sender, e) => WindowManager.ShowWindow<AboutWindow>().SetAboutMode());
        menu.Items.Add("Quit", null, (sender, e) => Application.Current.Shutdown());

        // The stock application icon is placeholder art until the app has an icon of its own.
        _trayIcon = new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "SymeRio",
            ContextMenuStrip = menu,
            Visible = true
        };
        _trayIcon.DoubleClick += (sender, e) => WindowManager.ShowLastWindow();
    }

    /// <summary>
    /// Also called by a second launch, which never created an icon.
    /// </summary>
    public static void RemoveTrayIcon()
    {
        _trayIcon?.Dispose();
        _trayIcon = null;
    }
}
