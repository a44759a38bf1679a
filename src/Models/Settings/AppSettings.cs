using System.Windows;
using SymeRio.Enums;

namespace SymeRio.Models.Settings;

/// <summary>
/// Everything the app keeps between runs; SettingsManager stores it as JSON. The bool options of
/// the recorder's menu are set by the menu items' names.
/// </summary>
public class AppSettings
{
    public bool LoggingEnabled { get; set; } = true;
    public LogLevelName LogLevel { get; set; } = LogLevelName.Info;

    public ProxyType ProxyType { get; set; } = ProxyType.SystemDefault;
    public ProxyAuthMode ProxyAuthMode { get; set; } = ProxyAuthMode.None;
    public string ProxyHost { get; set; } = "";
    public int ProxyPort { get; set; }

    public Point? MainWindowPos { get; set; }
    public int CountDownDuration { get; set; } = 3;
    public bool HideDesktopIcons { get; set; }
    public bool MuteNotification { get; set; }
    public bool DebugMode { get; set; }
    public string? SelectedMicrophone { get; set; }
    public string? SelectedWorkspace { get; set; }
    public BindableList<string> Resolutions { get; set; } = [];

    public bool DeveloperModeActive { get; set; }
    public bool DeveloperEnableCursorOnVideo { get; set; }
    public bool DeveloperEnableScreenshotPreview { get; set; }

    public AppSettings ShallowCopy() => (AppSettings)MemberwiseClone();
}
