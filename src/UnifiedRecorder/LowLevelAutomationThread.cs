using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using SymeRio.Helpers.WinApi;
using SymeRio.Managers;
using SymeRio.Models.Interactions;
using SymeRio.Services.RawInput;

namespace SymeRio.UnifiedRecorder
{
    /// <summary>
    /// The one background thread that owns the low-level mouse and keyboard hooks (they need a
    /// message loop), with a worker thread that hands the hooked input to the recorder subscribed
    /// at the time. The hooks only stamp and queue each event: Windows drops a hook whose callback
    /// keeps it waiting, so the UI Automation lookups and everything the recorder does run on the
    /// worker, one event after another. Started by the first recording, stopped on exit.
    /// </summary>
    public class LowLevelAutomationThread
    {
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_MENU = 0x12;
        private const int VK_CAPITAL = 0x14;
        /// <summary>ToUnicodeEx leaves the keyboard state, and so dead keys, untouched.</summary>
        private const uint TO_UNICODE_KEEP_STATE = 4;

        private static readonly ILogger _logger = LoggingManager.GetLogger<LowLevelAutomationThread>();
        private static LowLevelAutomationThread? _instance;

        private readonly BlockingCollection<Action> _work = new();
        private Dispatcher _hookDispatcher = null!;
        /// <summary>
        /// Read and changed under a lock on _work, so no event is queued behind Unsubscribe's
        /// marker or after StopSingleton.
        /// </summary>
        private UnifiedRecorder? _recorder;
        private InputEventGuiElement _lastElement = new();

        private LowLevelAutomationThread()
        {
            using var hooksSet = new ManualResetEventSlim();
            var hookThread = new Thread(() =>
            {
                _hookDispatcher = Dispatcher.CurrentDispatcher;
                var mouseHook = LowLevelHookApi.SetHook(LowLevelHookApi.WH_MOUSE_LL, MouseHookProc);
                var keyboardHook = LowLevelHookApi.SetHook(LowLevelHookApi.WH_KEYBOARD_LL, KeyboardHookProc);
                hooksSet.Set();
                Dispatcher.Run();
                LowLevelHookApi.UnhookWindowsHookEx(mouseHook);
                LowLevelHookApi.UnhookWindowsHookEx(keyboardHook);
            }) { IsBackground = true, Name = "Input hooks" };
            hookThread.SetApartmentState(ApartmentState.STA);
            hookThread.Start();

            new Thread(() =>
            {
                // A failed event, such as a screenshot while the secure desktop is up, is logged
                // and skipped, so the worker keeps running for the events after it.
                foreach (var work in _work.GetConsumingEnumerable())
                {
                    try
                    {
                        work();
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Input event failed");
                    }
                }
            }) { IsBackground = true, Name = "Input worker" }.Start();
            hooksSet.Wait();
        }

        /// <summary>
        /// From now on the recorder receives the input, stamped with its recording time.
        /// </summary>
        internal static void Subscribe(UnifiedRecorder recorder)
        {
            _instance ??= new LowLevelAutomationThread();
            lock (_instance._work)
                _instance._recorder = recorder;
        }

        /// <summary>
        /// Returns once the events already queued have reached the recorder, so none arrives later.
        /// </summary>
        internal static void Unsubscribe()
        {
            if (_instance == null)
                return;
            using var drained = new ManualResetEventSlim();
            lock (_instance._work)
            {
                _instance._recorder = null;
                _instance._work.Add(drained.Set);
            }
            drained.Wait();
        }

        public static void StopSingleton()
        {
            if (_instance == null)
                return;
            lock (_instance._work)
            {
                _instance._recorder = null;
                _instance._work.CompleteAdding();
            }
            _instance._hookDispatcher.InvokeShutdown();
            _instance = null;
        }

        private IntPtr MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            var eventCode = (int)wParam switch
            {
                WM_MOUSEMOVE => RawEventType.MouseMove,
                WM_LBUTTONDOWN => RawEventType.LeftMouseDown,
                WM_LBUTTONUP => RawEventType.LeftMouseUp,
                WM_RBUTTONDOWN => RawEventType.RightMouseDown,
                WM_RBUTTONUP => RawEventType.RightMouseUp,
                WM_MBUTTONDOWN => RawEventType.OtherMouseDown,
                WM_MBUTTONUP => RawEventType.OtherMouseUp,
                _ => 0
            };
            if (nCode >= 0 && eventCode != 0)
            {
                // MSLLHOOKSTRUCT starts with the cursor position.
                Queue(recorder => new RawInputEvent
                {
                    CursorScreenX = Marshal.ReadInt32(lParam),
                    CursorScreenY = Marshal.ReadInt32(lParam, 4),
                    TimestampMs = recorder.GetCurrentVideoTime(),
                    EventCode = eventCode
                });
            }
            return LowLevelHookApi.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        /// <summary>
        /// Key presses only; modifier keys alone are no event (they show in the text of the key
        /// they go with), so Shift for a capital does not end typing.
        /// </summary>
        private IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0
                && ((int)wParam == LowLevelHookApi.WM_KEYDOWN || (int)wParam == WM_SYSKEYDOWN))
            {
                // KBDLLHOOKSTRUCT starts with the virtual key and the scan code.
                var virtualKey = Marshal.ReadInt32(lParam);
                if (!IsModifierKey(virtualKey))
                {
                    var scanCode = Marshal.ReadInt32(lParam, 4);
                    Queue(recorder =>
                    {
                        GetCursorPos(out var cursor);
                        return new RawInputEvent
                        {
                            CursorScreenX = cursor.X,
                            CursorScreenY = cursor.Y,
                            TimestampMs = recorder.GetCurrentVideoTime(),
                            EventCode = RawEventType.KeyDown,
                            UnicodeChar = GetTypedText(virtualKey, scanCode)
                        };
                    });
                }
            }
            return LowLevelHookApi.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        /// <summary>
        /// Builds the event only while a recorder is subscribed, and queues it for that recorder.
        /// </summary>
        private void Queue(Func<UnifiedRecorder, RawInputEvent> buildEvent)
        {
            lock (_work)
            {
                var recorder = _recorder;
                if (recorder == null)
                    return;
                var inputEvent = buildEvent(recorder);
                _work.Add(() => Handle(recorder, inputEvent));
            }
        }

        /// <summary>
        /// Runs on the worker. A button release keeps the element of its press.
        /// </summary>
        private void Handle(UnifiedRecorder recorder, RawInputEvent inputEvent)
        {
            var point = new POINT { X = inputEvent.CursorScreenX, Y = inputEvent.CursorScreenY };
            switch (inputEvent.EventCode)
            {
                case RawEventType.MouseMove:
                    recorder.OnMouseMove(inputEvent);
                    return;
                case RawEventType.LeftMouseDown or RawEventType.RightMouseDown or RawEventType.OtherMouseDown:
                    _lastElement = GetElement(WindowFromPoint(point), () => AutomationElement.FromPoint(new Point(point.X, point.Y)));
                    break;
                case RawEventType.KeyDown:
                    _lastElement = GetElement(GetForegroundWindow(), () => AutomationElement.FocusedElement);
                    break;
            }
            recorder.OnInput(inputEvent, _lastElement);
        }

        /// <summary>
        /// An element that is gone or an application that does not answer gives an empty element,
        /// and so does a window of this app: its elements answer on the UI thread, which may be
        /// waiting in Unsubscribe for this very worker.
        /// </summary>
        private static InputEventGuiElement GetElement(IntPtr window, Func<AutomationElement> find)
        {
            GetWindowThreadProcessId(window, out var processId);
            if (processId == Environment.ProcessId)
                return new InputEventGuiElement();
            try
            {
                var current = find().Current;
                var bounds = current.BoundingRectangle;
                return new InputEventGuiElement
                {
                    Name = current.Name,
                    ControlType = current.ControlType.ProgrammaticName,
                    Rect = bounds.IsEmpty ? new() : new()
                    {
                        Left = (int)bounds.Left,
                        Top = (int)bounds.Top
                    }
                };
            }
            catch (Exception)
            {
                return new InputEventGuiElement();
            }
        }

        private static bool IsModifierKey(int virtualKey) =>
            virtualKey is >= VK_SHIFT and <= VK_MENU or VK_CAPITAL or >= 0xA0 and <= 0xA5 or 0x5B or 0x5C;

        /// <summary>
        /// The text the key types in the foreground window's keyboard layout with the modifiers
        /// now held; null when it types none. Backspace counts as typing, other control characters
        /// (Enter, Tab, Ctrl+letter) do not.
        /// </summary>
        private static string? GetTypedText(int virtualKey, int scanCode)
        {
            var keyState = new byte[256];
            foreach (var modifier in new[] { VK_SHIFT, VK_CONTROL, VK_MENU })
                if ((GetAsyncKeyState(modifier) & 0x8000) != 0)
                    keyState[modifier] = 0x80;
            keyState[VK_CAPITAL] = (byte)(GetKeyState(VK_CAPITAL) & 1);

            var layout = GetKeyboardLayout(GetWindowThreadProcessId(GetForegroundWindow(), out _));
            var text = new StringBuilder(8);
            var length = ToUnicodeEx((uint)virtualKey, (uint)scanCode, keyState, text, text.Capacity, TO_UNICODE_KEEP_STATE, layout);
            return length > 0 && (text[0] == '\b' || !char.IsControl(text[0])) ? text.ToString(0, length) : null;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);
    }
}
