/*
 * A fixed OS tag plus OS and app version strings, read at construction.
 */
using SymeRio.Services;

namespace SymeRio.Models.Upload.MetaData;

public class RecorderMetadata
{
    public string Os { get; } = "WIN";
    public string OsVersion { get; } = Environment.OSVersion.ToString();
    public string AppVersion { get; } = AppUpdateManager.GetRecorderVersion();
}
