using System.IO;
using System.Text.Json;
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
}
