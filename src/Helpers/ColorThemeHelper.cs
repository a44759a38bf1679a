using System.Windows.Media;
using Microsoft.Win32;

namespace SymeRio.Helpers;

/// <summary>
/// Sets the ThemedButton colours to match the Windows app theme (light or dark).
/// </summary>
public static class ColorThemeHelper
{
    private const string PERSONALIZE_KEY = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    /// <summary>
    /// Read once at startup. AppsUseLightTheme is 0 for dark; a missing key or value counts as
    /// light, as in Windows.
    /// </summary>
    public static void Initialize()
    {
        bool isLight = Registry.GetValue(PERSONALIZE_KEY, "AppsUseLightTheme", 1) is not 0;

        var resources = Application.Current.Resources;
        resources["ThemedButtonBackground"] = new SolidColorBrush(isLight ? Color.FromRgb(0xF3, 0xF3, 0xF3) : Color.FromRgb(0x2B, 0x2B, 0x2B));
        resources["ThemedButtonForeground"] = new SolidColorBrush(isLight ? Colors.Black : Colors.White);
    }
}
