using SymeRio.Models.Settings;
using Xunit;

namespace SymeRio.Tests;

public class ResolutionTests
{
    [Fact]
    public void MenuHeadersAndSavedSizesParse_OtherItemsGiveNull()
    {
        // A preset header, and an entry saved from the window overlay's "{width} x {height}" text.
        var preset = Resolution.ParseResolutionFromText("1280 x 720");
        Assert.Equal((1280, 720), (preset.Width, preset.Height));
        var saved = Resolution.ParseResolutionFromText("1936 x 1095");
        Assert.Equal((1936, 1095), (saved.Width, saved.Height));

        // Submenu and command headers are not sizes.
        Assert.Null(Resolution.ParseResolutionFromText("4:3"));
        Assert.Null(Resolution.ParseResolutionFromText("Custom"));
    }
}
