using System.IO;

namespace SymeRio.Constants;

public static class GENERAL
{
    /// <summary>
    /// Recordings and the log file live here; it ends with a separator, because callers append
    /// file names to it.
    /// </summary>
    public static readonly string APP_TEMP_DIRECTORY = Path.Combine(Path.GetTempPath(), "SymeRio") + Path.DirectorySeparatorChar;
    public const string CREDENTIAL_NAME = "SymeRio.Recorder.Session";
    public const string CREDENTIAL_PROXY = "SymeRio.Recorder.Proxy";
    /// <summary>
    /// True when the app is pointed at a server other than production.
    /// </summary>
    public static readonly bool IS_STAGE = URL.SERVER_OVERRIDE != null;
}
