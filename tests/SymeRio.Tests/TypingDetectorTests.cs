using SymeRio.Services.RawInput;
using Xunit;

namespace SymeRio.Tests;

public class TypingDetectorTests
{
    private static RawInputEvent Key(long time, string? text) =>
        new() { TimestampMs = time, EventCode = RawEventType.KeyDown, UnicodeChar = text };

    private static IEnumerable<(int, long)> Codes(List<RawInputEvent> markers) =>
        markers.Select(marker => (marker.EventCode, marker.TimestampMs));

    [Fact]
    public void TypingStartsAtATextKey_AndEndsAtItsLastKeyOnAPauseAClickOrTheEnd()
    {
        var detector = new TypingDetector();
        Assert.Equal([(RawEventType.StartTyping, 0L)], Codes(detector.Next(Key(0, "a"))));
        Assert.Empty(detector.Next(Key(100, "b")));

        // A pause longer than the idle gap splits the span.
        Assert.Equal([(RawEventType.EndTyping, 100L), (RawEventType.StartTyping, 5000L)], Codes(detector.Next(Key(5000, "c"))));

        var click = new RawInputEvent { TimestampMs = 5100, EventCode = RawEventType.LeftMouseDown };
        Assert.Equal([(RawEventType.EndTyping, 5000L)], Codes(detector.Next(click)));
        Assert.Empty(detector.Next(Key(5200, null)));

        detector.Next(Key(6000, "x"));
        Assert.Equal([(RawEventType.EndTyping, 6000L)], Codes(detector.Finish()));
        Assert.Empty(detector.Finish());
    }
}
