namespace SymeRio.Services.RawInput;

/// <summary>
/// Decides where typing starts and ends among the key and click events of one recording. Typing
/// starts at a key that types text (UnicodeChar set) and ends, stamped at its last such key, when
/// any other key or click comes, when a text key follows a pause longer than IDLE_GAP_MS, or at
/// Finish. Modifier keys alone are not passed in, so Shift for a capital does not end typing.
/// </summary>
public class TypingDetector
{
    public const int IDLE_GAP_MS = 2000;

    private RawInputEvent? _lastTextKey;

    /// <summary>
    /// Returns the markers to record before this event: EndTyping, StartTyping, both (after a
    /// pause) or none.
    /// </summary>
    public List<RawInputEvent> Next(RawInputEvent inputEvent)
    {
        var typesText = inputEvent.EventCode == RawEventType.KeyDown && inputEvent.UnicodeChar != null;
        var markers = new List<RawInputEvent>();
        if (_lastTextKey != null && (!typesText || inputEvent.TimestampMs - _lastTextKey.TimestampMs > IDLE_GAP_MS))
            markers.AddRange(Finish());

        if (typesText)
        {
            if (_lastTextKey == null)
                markers.Add(Marker(inputEvent, RawEventType.StartTyping));
            _lastTextKey = inputEvent;
        }
        return markers;
    }

    /// <summary>
    /// Ends typing that is still going on, as at the end of the recording: one EndTyping or none.
    /// </summary>
    public List<RawInputEvent> Finish()
    {
        if (_lastTextKey == null)
            return [];
        var end = Marker(_lastTextKey, RawEventType.EndTyping);
        _lastTextKey = null;
        return [end];
    }

    private static RawInputEvent Marker(RawInputEvent at, int eventCode) => new()
    {
        CursorScreenX = at.CursorScreenX,
        CursorScreenY = at.CursorScreenY,
        TimestampMs = at.TimestampMs,
        EventCode = eventCode
    };
}
