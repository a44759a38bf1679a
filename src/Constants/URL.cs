namespace SymeRio.Constants;

public static class URL
{
    /// <summary>
    /// The environment variable SYMERIO_SERVER_URL points every address below at one server, such
    /// as the API stand-in in stubs/.
    /// </summary>
    public static readonly string? SERVER_OVERRIDE = Environment.GetEnvironmentVariable("SYMERIO_SERVER_URL")?.TrimEnd('/');
    public static readonly string API_URL = SERVER_OVERRIDE ?? "https://api.symerio.example";
    public static readonly string FRONTEND_URL = SERVER_OVERRIDE ?? "https://app.symerio.example";
    public static readonly string LOGIN_URL = FRONTEND_URL + "/login/recorder";
    public static readonly string UPDATE_URL = (SERVER_OVERRIDE ?? "https://releases.symerio.example") + "/releases";
}
