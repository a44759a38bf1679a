using Microsoft.Extensions.Logging;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Velopack;
using SymeRio.Helpers;
using SymeRio.Helpers.Http;
using SymeRio.Helpers.WinApi;
using SymeRio.Managers;
using SymeRio.Services;
using SymeRio.UnifiedRecorder;
using SymeRio.Views.Windows;

namespace SymeRio {
    public partial class App : Application {
        private static readonly ILogger _logger = LoggingManager.GetLogger<App>();
        /// <summary>
        /// The mutex name is shared by every launch; whichever process creates it first is the
        /// running instance.
        /// </summary>
        private const string MUTEX_ID = $"__SYMERIO_RECORDER_APP_IS_RUNNING_MUTEX__";
        private const string SESSION_ID_PREFIX = "symerio://login/?session_id=";
        /// <summary>
        /// A registered message id matches across processes, so a broadcast from a second launch
        /// reaches the first one's hook.
        /// </summary>
        private readonly int WM_APP_MESSAGE_ID = Win32Helper.RegisterWindowMessage("WM_SYMERIO_RECORDER");

        private const int HWND_BROADCAST = 0xFFFF;

        private const int WM_COMMAND_OPEN_APP = 0;
        private const int WM_COMMAND_QUIT = 1;
        private const int WM_COMMAND_SHOW_PREFERENCES = 2;
        private const int WM_COMMAND_SHOW_ABOUT = 3;

        private Mutex? _mutex;
        private bool _isNewInstance = false;

        [STAThread]
        public static void Main(string[] args) {
            // velopack startup
            VelopackApp.Build().Run();
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        protected override async void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            _logger.LogDebug("Application starting.");
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;

            try {
                // check other app instances
                _mutex = new Mutex(true, MUTEX_ID, out _isNewInstance);

                // Only a single argument counts; none or several are treated as a plain open
                // request.
                var arg = e.Args.Length == 1 ? e.Args[0] : string.Empty;

                // A second launch turns its argument into a broadcast command and exits without
                // creating any UI.
                if (!_isNewInstance) {
                    switch (arg) {
                        case "--exec-task-preferences": Win32Helper.PostMessage(HWND_BROADCAST, WM_APP_MESSAGE_ID, WM_COMMAND_SHOW_PREFERENCES, IntPtr.Zero); break;
                        case "--exec-task-quit": Win32Helper.PostMessage(HWND_BROADCAST, WM_APP_MESSAGE_ID, WM_COMMAND_QUIT, IntPtr.Zero); break;
                        case "--exec-task-about": Win32Helper.PostMessage(HWND_BROADCAST, WM_APP_MESSAGE_ID, WM_COMMAND_SHOW_ABOUT, IntPtr.Zero); break;
                        default: Win32Helper.PostMessage(HWND_BROADCAST, WM_APP_MESSAGE_ID, WM_COMMAND_OPEN_APP, IntPtr.Zero); break;
                    }

                    Shutdown();
                    return;
                }

                // prepare tray icon and context menu
                ColorThemeHelper.Initialize();
                TrayIconManager.CreateTrayIcon();
                JumpListHelper.CreateJumpList();

                // register symerio app protocol handler
                ProtocolHandlerHelper.RegisterProtocolHandler();

                // check protocol first
                var sessionId = ExtractSessionIdFromCommandLine(arg);
                // A session from the link wins and is stored; otherwise the stored one is used,
                // which may be empty.
                if (string.IsNullOrEmpty(sessionId)) {
                    // check locally saved sessions second
                    sessionId = CredentialManagerHelper.GetSessionId();
                }
                else {
                    // save session id to local for next startups
                    CredentialManagerHelper.SaveSessionId(sessionId);
                }

                // create main window
                RecorderWindow mainWindow = WindowManager.ShowWindow<RecorderWindow>();
                mainWindow.InitiateLogin(sessionId);

                // create wndproc to exec tasks
                var source = HwndSource.FromHwnd(WindowHelper.GetWindowHandle(mainWindow));
                source.AddHook(AppWndProc);
            }
            catch (Exception exception) {
                _logger.LogError(exception, "Unknown error during application startup");
                MessageBox.Show("Unknown error occured while starting SymeRio.\n" +
                    "Please contact us at info@support.example for assistance.\n" +
                    exception.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // A failure at startup still lets OnExit run.
                Current.Shutdown();
            }
        }

        private string ExtractSessionIdFromCommandLine(string url) {
            if (url.StartsWith(SESSION_ID_PREFIX, StringComparison.OrdinalIgnoreCase))
                return url.Substring(SESSION_ID_PREFIX.Length);

            return string.Empty;
        }

        /// <summary>
        /// The exception is not marked handled, so after the message WPF still ends the app; the
        /// overlay and settings are reset first.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            _logger.LogError(e.Exception, "Unhandled exception catched");
            BlackOverlayWindow.HideOverlay();
            SettingsManager.RestoreInCaseException();
            MessageBox.Show("Unknown error occured!\r\n" +
                "please contact us at info@support.example\r\n" +
                $"\r\n({e.Exception.Message})", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private nint AppWndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled) {
            if (msg == WM_APP_MESSAGE_ID) {
                switch (wParam.ToInt32()) {
                    case WM_COMMAND_SHOW_ABOUT: WindowManager.ShowWindow<AboutWindow>().SetAboutMode(); break;
                    case WM_COMMAND_SHOW_PREFERENCES: WindowManager.ShowWindow<SettingsWindow>(); break;
                    case WM_COMMAND_QUIT: Application.Current.Shutdown(); break;
                    // Open requests and unknown command values both bring back the last window.
                    default: WindowManager.ShowLastWindow(); break;
                }

                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// A second instance also gets here, but only the first one removes the jump list.
        /// </summary>
        protected override void OnExit(ExitEventArgs e) {
            _mutex?.Dispose();

            LowLevelAutomationThread.StopSingleton();
            SettingsManager.SaveSettings();
            
            TrayIconManager.RemoveTrayIcon();
            if (_isNewInstance) {
                JumpListHelper.RemoveJumpList();
            }
            base.OnExit(e);
        }
    }
}
