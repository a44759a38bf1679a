/*
 * Integer codes for recorded input events: mouse events in the 10s, key events in the 20s, typing
 * start and end in the 30s, and -1 for an unrecognised event.
 */
namespace SymeRio.Enums
{
    public class InputEventCodes
    {
        public const int UNKNOWN_EVENT = -1;

        public const int MOUSE_MOVE = 10;

        public const int LEFT_MOUSE_DOWN = 11;

        public const int LEFT_MOUSE_UP = 12;

        public const int LEFT_MOUSE_DRAGGED = 13;

        public const int RIGHT_MOUSE_DOWN = 14;

        public const int RIGHT_MOUSE_UP = 15;

        public const int RIGHT_MOUSE_DRAGGED = 16;

        public const int OTHER_MOUSE_DOWN = 17;

        public const int OTHER_MOUSE_UP = 18;

        public const int OTHER_MOUSE_DRAGGED = 19;

        public const int KEY_DOWN = 20;

        public const int KEY_UP = 21;

        public const int TYPING_START = 30;

        public const int TYPING_END = 31;
    }
}
