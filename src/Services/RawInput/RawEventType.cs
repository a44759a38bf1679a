using SymeRio.Enums;

namespace SymeRio.Services.RawInput;

/// <summary>
/// The event codes of raw input, the same numbers as InputEventCodes, which are what the input
/// events file holds.
/// </summary>
public static class RawEventType
{
    public const int MouseMove = InputEventCodes.MOUSE_MOVE;
    public const int LeftMouseDown = InputEventCodes.LEFT_MOUSE_DOWN;
    public const int LeftMouseUp = InputEventCodes.LEFT_MOUSE_UP;
    public const int RightMouseDown = InputEventCodes.RIGHT_MOUSE_DOWN;
    public const int RightMouseUp = InputEventCodes.RIGHT_MOUSE_UP;
    public const int OtherMouseDown = InputEventCodes.OTHER_MOUSE_DOWN;
    public const int OtherMouseUp = InputEventCodes.OTHER_MOUSE_UP;
    public const int KeyDown = InputEventCodes.KEY_DOWN;
    public const int StartTyping = InputEventCodes.TYPING_START;
    public const int EndTyping = InputEventCodes.TYPING_END;

    /// <summary>
    /// A closing marker that may trail the last EndTyping; VideoRecording drops those before it
    /// saves (DiscardTrailingTypingEndEvents). Next in the 3x typing group, not an InputEventCodes
    /// value; TypingDetector ends every span with EndTyping, so nothing here emits it.
    /// </summary>
    public const int FinishTyping = 32;
}
