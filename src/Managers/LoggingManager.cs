/*
 * Builds one file-logging service provider the first time the class is used and hands out typed
 * loggers from it. The minimum level comes from settings at that point and is kept in a static
 * field that the filter reads on every entry, so SetLogLevel takes effect without rebuilding the
 * provider. The log file sits in the app temp directory, and the class can check that it exists
 * and open it in Notepad.
 */
using System.Diagnostics;
using System.IO;
using Karambolo.Extensions.Logging.File;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SymeRio.Enums;
using SymeRio.Helpers;

namespace SymeRio.Managers;

internal class LoggingManager
{
    private const string LOG_FILENAME = "recorder-app-log.txt";

    /// <summary>
    /// Built by the static initialiser, so the settings are read once, when the class is first
    /// touched.
    /// </summary>
    private static readonly ServiceProvider _serviceProvider = ConfigureLogging();

    /// <summary>
    /// Read by the filter on every entry. It has no initialiser, so the value ConfigureLogging sets
    /// while _serviceProvider is built stays.
    /// </summary>
    private static LogLevel _allowedLogLevel;

    private static ServiceProvider ConfigureLogging()
    {
        bool isEnabled = SettingsManager.Settings.LoggingEnabled;
        var logLevelName = SettingsManager.Settings.LogLevel;

        // Example: LogLevelName.Info becomes LogLevel.Information, so Debug and Trace entries are
        // dropped, and Disabled becomes LogLevel.None, the highest value, so the filter rejects
        // every level from Trace to Critical.
        _allowedLogLevel = ConvertLogLevelName(logLevelName);

        var serviceCollection = new ServiceCollection();

        serviceCollection.AddLogging(builder =>
        {
            builder.AddFile(options =>
            {

                options.RootPath = Constants.GENERAL.APP_TEMP_DIRECTORY;
                options.Files = [
                    new LogFileOptions
                    {
                        // The path is relative to RootPath, and the size cap is 10 × 1024 × 1024 =
                        // 10,485,760 bytes.
                        Path = LOG_FILENAME,
                        FileAccessMode = LogFileAccessMode.KeepOpen,
                        MaxFileSize = 10 * 1024 * 1024,
                    }
                    ];
            });

            // The allowed level is read on each call, so SetLogLevel changes it while running.
            builder.AddFilter((string category, LogLevel level) =>
            {
                return level >= _allowedLogLevel;
            });
        });

        return serviceCollection.BuildServiceProvider();

    }

    public static ILogger<T> GetLogger<T>()
    {
        // Every call asks the same provider, and GetRequiredService throws if the logger can't be
        // resolved.
        return _serviceProvider.GetRequiredService<ILogger<T>>();
    }

    public static void SetLogLevel(LogLevelName logLevelName)
    {
        _allowedLogLevel = ConvertLogLevelName(logLevelName);
    }
    public static bool IsLogFileExists()
    {
        // The path is plain concatenation, the same as in OpenLogFile, so APP_TEMP_DIRECTORY must
        // end with a separator for this to name the file inside it.
        return File.Exists(Constants.GENERAL.APP_TEMP_DIRECTORY + LOG_FILENAME);
    }

    public static void OpenLogFile()
    {
        string fileName = Constants.GENERAL.APP_TEMP_DIRECTORY + LOG_FILENAME;
        // With UseShellExecute the shell locates notepad.exe, and the log path is passed as the
        // raw argument string.
        ProcessStartInfo startInfo = new ProcessStartInfo()
        {
            FileName = "notepad.exe",
            Arguments = fileName,
            UseShellExecute = true
        };
        Process.Start(startInfo);
    }

    private static LogLevel ConvertLogLevelName(LogLevelName logLevelName)
    {
        switch (logLevelName)
        {
            case LogLevelName.Disabled:
                return LogLevel.None;
            case LogLevelName.Trace:
                return LogLevel.Trace;
            case LogLevelName.Debug:
                return LogLevel.Debug;
            case LogLevelName.Info:
                return LogLevel.Information;
            case LogLevelName.Warning:
                return LogLevel.Warning;
            case LogLevelName.Error:
                return LogLevel.Error;
            case LogLevelName.Critical:
                return LogLevel.Critical;
            // Any value not listed above falls back to Information, the same result as Info.
            default:
                return LogLevel.Information;
        }
    }
}
