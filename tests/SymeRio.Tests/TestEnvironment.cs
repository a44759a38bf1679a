using System.Runtime.CompilerServices;
using ApiStandIn;
using Xunit;

// Tests share the one settings object and log, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymeRio.Tests;

/// <summary>
/// Runs before any test: starts the API stand-in in this process, points the recorder's URLs at it
/// and keeps settings, credentials, logs and recordings in a temporary folder, never the user's.
/// </summary>
internal static class TestEnvironment
{
    public static ApiStandInServer Server { get; private set; } = null!;

    [ModuleInitializer]
    internal static void Initialize()
    {
        var root = Directory.CreateTempSubdirectory("symerio-tests-").FullName;
        // The folders must exist: GetFolderPath gives "" for a missing one.
        foreach (var (variable, folder) in new[] { ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data"), ("TMPDIR", "tmp") })
        {
            Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(root, folder)).FullName);
        }

        Server = ApiStandInServer.Start();
        Environment.SetEnvironmentVariable("SYMERIO_SERVER_URL", Server.BaseUrl);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            Server.Dispose();
            Directory.Delete(root, true);
        };
    }
}
