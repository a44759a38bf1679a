using SymeRio.Services;
using Velopack;
using Xunit;

namespace SymeRio.Tests;

public class AppUpdateTests
{
    [Fact]
    public async Task ABuildVelopackDidNotInstallIsDevModeWithNoVersionAndNoUpdate()
    {
        // As Program.Main does before anything else.
        VelopackApp.Build().Run();

        Assert.True(AppUpdateManager.IsDevMode);
        Assert.Null(AppUpdateManager.GetCurrentAppVersion());
        Assert.Null(await AppUpdateManager.CheckUpdate(true));
    }
}
