using System.Net;
using System.Reflection;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.Http;
using SymeRio.Managers;
using Xunit;

namespace SymeRio.Tests;

public class SettingsTests
{
    private static string SettingsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SymeRio", "settings.json");

    /// <summary>
    /// Reads the file the way the app does at start.
    /// </summary>
    private static Models.Settings.AppSettings LoadFromFile() => (Models.Settings.AppSettings)typeof(SettingsManager)
        .GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;

    [Fact]
    public void SavedSettingsAreReadBack_AndAnUnreadableFileGivesDefaults()
    {
        var settings = SettingsManager.Settings;
        settings.ProxyType = ProxyType.Socks5;
        settings.CountDownDuration = 10;
        settings.Resolutions.Add("800 x 600");
        SettingsManager.SaveSettings();

        var loaded = LoadFromFile();
        Assert.Equal(ProxyType.Socks5, loaded.ProxyType);
        Assert.Equal(10, loaded.CountDownDuration);
        Assert.Contains("800 x 600", loaded.Resolutions);

        File.WriteAllText(SettingsFile, "{ not json");
        Assert.Equal(3, LoadFromFile().CountDownDuration);

        settings.ProxyType = ProxyType.SystemDefault;
        settings.Resolutions.Remove("800 x 600");
        SettingsManager.SaveSettings();
    }

    [Fact]
    public void ProxyIsOffWhenDisabled_AndACustomProxyUsesItsSchemeHostAndPort()
    {
        var settings = SettingsManager.Settings;
        try
        {
            settings.ProxyType = ProxyType.Disabled;
            using var disabled = new HttpClientHandler();
            ProxyHelper.ConfigureProxy(disabled);
            Assert.False(disabled.UseProxy);

            settings.ProxyType = ProxyType.Socks5;
            settings.ProxyHost = "proxy.example";
            settings.ProxyPort = 1080;
            settings.ProxyAuthMode = ProxyAuthMode.None;
            using var custom = new HttpClientHandler();
            ProxyHelper.ConfigureProxy(custom);
            Assert.True(custom.UseProxy);
            Assert.Equal(new Uri("socks5://proxy.example:1080"), ((WebProxy)custom.Proxy!).Address);
        }
        finally
        {
            settings.ProxyType = ProxyType.SystemDefault;
        }
    }

    [Fact]
    public void OnlyLinesAtOrAboveTheLevelReachTheLogFile_AndSetLogLevelChangesIt()
    {
        var logger = LoggingManager.GetLogger<SettingsTests>();
        var marker = Guid.NewGuid().ToString("N");
        try
        {
            LoggingManager.SetLogLevel(LogLevelName.Warning);
            logger.LogInformation("info-{Marker}", marker);
            logger.LogWarning("warning-{Marker}", marker);
            LoggingManager.SetLogLevel(LogLevelName.Debug);
            logger.LogDebug("debug-{Marker}", marker);

            using var reader = new StreamReader(new FileStream(Constants.GENERAL.APP_TEMP_DIRECTORY + "recorder-app-log.txt",
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            var log = reader.ReadToEnd();
            Assert.DoesNotContain("info-" + marker, log);
            Assert.Contains("warning-" + marker, log);
            Assert.Contains("debug-" + marker, log);
        }
        finally
        {
            LoggingManager.SetLogLevel(SettingsManager.Settings.LogLevel);
        }
    }
}
