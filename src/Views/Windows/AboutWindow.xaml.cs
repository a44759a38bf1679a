using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velopack;
using SymeRio.Helpers;
using SymeRio.Managers;
using SymeRio.Services;

namespace SymeRio.Views.Windows
{
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Holds the result of the last update check; null means none was found or no check has
        /// run.
        /// </summary>
        private UpdateInfo _update;
        private int clickCount = 0;
        private DateTime firstClickTime = DateTime.MinValue;
        private bool _developerMode;
        private UiMode _mode;

        enum UiMode { About, CheckUpdate }

        public AboutWindow() {
            InitializeComponent();
            LogoImage.MouseDown += LogoImage_Click;
        }

        public void SetAboutMode() {
            _mode = UiMode.About;
            _developerMode = SettingsManager.Settings.DeveloperModeActive;
            InfoLabel.Text = BuildVersionInfoText();
        }

        public void SetCheckUpdateMode() {
            _mode = UiMode.CheckUpdate;
            InfoLabel.Text = "Please wait, checking updates...";
            // Queued on the dispatcher so the window can be shown before the check starts.
            Dispatcher.BeginInvoke(() => RunUpdateCheck());
        }

        private string BuildVersionInfoText() {
            string version = AppUpdateManager.GetCurrentAppVersion()?.ToString();

            // With no installed version, the label shows the recorder version marked as a
            // development build.
            if (string.IsNullOrEmpty(version)) {
                version = "DEV-" + AppUpdateManager.GetRecorderVersion();
            }

            string text = $"Version: {version}" +
                          $"\n\n© SymeRio 2023-{DateTime.Now.Year}";

            if (_developerMode) 
                text += $"\nDEVELOPER MODE ACTIVE";

            return text;
        }

        /// <summary>
        /// Async void, so any exception it doesn't catch would reach the dispatcher's unhandled
        /// handler; the catch keeps a failed check to a label change.
        /// </summary>
        private async void RunUpdateCheck() {
            try {
                _update = await AppUpdateManager.CheckUpdate(true);
                if (_update == null) {
                    InfoLabel.Text = "No new version is available,\nyou are using the latest version.";
                }
                else {
                    InfoLabel.Text = "New version available!";
                    // A found update is handed to the main window, which is shown first.
                    var win = WindowManager.ShowWindow<RecorderWindow>();
                    win.InitiateAppUpdate(_update);
                }
            }
            catch (Exception) {
                InfoLabel.Text = "Failed to check version information";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Only counts clicks while Shift is held, and never in update-check mode.
        /// </summary>
        void LogoImage_Click(object sender, MouseButtonEventArgs e) {
            if (_mode == UiMode.CheckUpdate) return;
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) return;
            

            // DEVELOPER MODE!
            var currentTime = DateTime.Now;
            // Five Shift-clicks within three seconds of the first one turn the mode on; a click
            // after that window starts a new count at 1.
            if ((currentTime - firstClickTime).TotalSeconds > 3) {
                firstClickTime = currentTime;
                clickCount = 1;
            }
            else {
                clickCount++;
            }

            // Once the mode is on, further clicks change nothing, and nothing here turns it back
            // off.
            if (clickCount >= 5 && !_developerMode) {
                _developerMode = true;
                SettingsManager.Settings.DeveloperModeActive = true;
                SettingsManager.SaveSettings();
                MessageBox.Show("Developer mode activated!");
                InfoLabel.Text = BuildVersionInfoText();
            }
        }
    }
}
