using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using Microsoft.Win32;
using SymeRio.Models.Settings;

namespace SymeRio.Helpers;

/// <summary>
/// Holds the one settings object of the app, read from the user's app-data folder on first use.
/// </summary>
public static class SettingsManager
{
    private static readonly JsonSerializerOptions JSON_OPTIONS = new() { WriteIndented = true };

    private static string SettingsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SymeRio", "settings.json");

    public static AppSettings Settings { get; private set; } = LoadSettings();

    /// <summary>
    /// A missing or unreadable file gives the defaults.
    /// </summary>
    private static AppSettings LoadSettings()
    {
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile)) ?? new AppSettings();
        }
        catch (Exception)
        {
            return new AppSettings();
        }
    }

    public static void SaveSettings()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(Settings, JSON_OPTIONS));
    }

    private const string NOTIFICATIONS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings";
    private const string TOASTS_ENABLED = "NOC_GLOBAL_SETTING_TOASTS_ENABLED";
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    private static IntPtr _hiddenDesktopIcons;
    private static bool _notificationsMuted;
    private static object? _previousToastsEnabled;

    /// <summary>
    /// For a recording: hides the desktop icons and mutes notifications when the settings say
    /// so. RestoreSettings, or RestoreInCaseException, puts them back.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static void ApplySettings(AppSettings settings)
    {
        if (settings.HideDesktopIcons)
        {
            var desktopIcons = FindDesktopIcons();
            if (IsWindowVisible(desktopIcons))
            {
                ShowWindow(desktopIcons, SW_HIDE);
                _hiddenDesktopIcons = desktopIcons;
            }
        }

        if (settings.MuteNotification && !_notificationsMuted)
        {
            using var key = Registry.CurrentUser.CreateSubKey(NOTIFICATIONS_KEY);
            _previousToastsEnabled = key.GetValue(TOASTS_ENABLED);
            key.SetValue(TOASTS_ENABLED, 0, RegistryValueKind.DWord);
            _notificationsMuted = true;
        }
    }

    [SupportedOSPlatform("windows")]
    public static void RestoreSettings(AppSettings settings)
    {
        if (settings.HideDesktopIcons)
            ShowDesktopIcons();
        if (settings.MuteNotification)
            UnmuteNotifications();
    }

    /// <summary>
    /// Puts back whatever ApplySettings changed, whatever the settings say now.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static void RestoreInCaseException()
    {
        ShowDesktopIcons();
        UnmuteNotifications();
    }

    private static void ShowDesktopIcons()
    {
        if (_hiddenDesktopIcons != IntPtr.Zero)
            ShowWindow(_hiddenDesktopIcons, SW_SHOW);
        _hiddenDesktopIcons = IntPtr.Zero;
    }

    /// <summary>
    /// The old value is written back, or removed if there was none.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static void UnmuteNotifications()
    {
        if (!_notificationsMuted)
            return;
        using var key = Registry.CurrentUser.CreateSubKey(NOTIFICATIONS_KEY);
        if (_previousToastsEnabled == null)
            key.DeleteValue(TOASTS_ENABLED, false);
        else
            key.SetValue(TOASTS_ENABLED, _previousToastsEnabled, RegistryValueKind.DWord);
        _notificationsMuted = false;
    }

    /// <summary>
    /// The icon list sits in SHELLDLL_DefView under Progman, or under one of the WorkerW windows
    /// once the wallpaper has been animated.
    /// </summary>
    private static IntPtr FindDesktopIcons()
    {
        var defView = FindWindowEx(FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
        for (var workerW = IntPtr.Zero; defView == IntPtr.Zero;)
        {
            workerW = FindWindowEx(IntPtr.Zero, workerW, "WorkerW", null);
            if (workerW == IntPtr.Zero)
                break;
            defView = FindWindowEx(workerW, IntPtr.Zero, "SHELLDLL_DefView", null);
        }
        return FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string lpClassName, string? lpWindowName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string? lpszWindow);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);
}
