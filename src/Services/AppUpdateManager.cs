using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Sources;
using SymeRio.Helpers.Velopack;
using SymeRio.Managers;

namespace SymeRio.Services;

/// <summary>
/// Checks, downloads and installs updates through Velopack from the feed at Constants.URL.UPDATE_URL;
/// downloads take the app's proxy settings.
/// </summary>
internal class AppUpdateManager
{
    private static readonly ILogger _logger = LoggingManager.GetLogger<AppUpdateManager>();
    private static readonly UpdateManager _updateManager =
        new(new SimpleWebSource(Constants.URL.UPDATE_URL, new AutoProxyHttpClientFileDownloader()));

    /// <summary>
    /// True for a build that Velopack did not install, such as one started from its build folder.
    /// </summary>
    public static bool IsDevMode => !_updateManager.IsInstalled;

    /// <summary>
    /// The installed version, or null for a development build.
    /// </summary>
    public static SemanticVersion? GetCurrentAppVersion() => _updateManager.CurrentVersion;

    /// <summary>
    /// The version the recorder's own assembly was built with, such as "1.0.0".
    /// </summary>
    public static string GetRecorderVersion() =>
        typeof(AppUpdateManager).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>
    /// Returns the newer release on the feed, or null when there is none. With skipInDevMode a
    /// development build, which has no installed version to compare, returns null without asking
    /// the feed. Failures are thrown to the caller.
    /// </summary>
    public static async Task<UpdateInfo?> CheckUpdate(bool skipInDevMode)
    {
        if (skipInDevMode && IsDevMode)
        {
            _logger.LogDebug("Update check skipped for a development build");
            return null;
        }

        var updateInfo = await _updateManager.CheckForUpdatesAsync();
        _logger.LogInformation("Update check found {Version}", updateInfo?.TargetFullRelease.Version?.ToString() ?? "no update");
        return updateInfo;
    }

    /// <summary>
    /// progress gets whole percents from 0 to 100, possibly off the UI thread.
    /// </summary>
    public static Task DownloadUpdatesAsync(UpdateInfo updateInfo, Action<int> progress) =>
        _updateManager.DownloadUpdatesAsync(updateInfo, progress);

    /// <summary>
    /// Exits the app, installs the downloaded release and starts it again.
    /// </summary>
    public static void ApplyUpdate(UpdateInfo updateInfo)
    {
        _logger.LogInformation("Applying update {Version}", updateInfo.TargetFullRelease.Version);
        _updateManager.ApplyUpdatesAndRestart(updateInfo.TargetFullRelease);
    }
}
