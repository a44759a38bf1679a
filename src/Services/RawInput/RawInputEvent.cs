namespace SymeRio.Services.RawInput;

/// <summary>
/// One hooked mouse or keyboard event, or a typing marker. TimestampMs is recording time, the
/// clock of VideoRecording.GetCurrentVideoTime, and the position is in screen pixels.
/// </summary>
public class RawInputEvent
{
    public int CursorScreenX { get; init; }
    public int CursorScreenY { get; init; }
    public long TimestampMs { get; init; }
    public int EventCode { get; init; }

    /// <summary>
    /// The text a key types (backspace included); null for keys that type none and for the mouse.
    /// </summary>
    public string? UnicodeChar { get; init; }
}
