using System.Diagnostics;
using System.Windows;

namespace SymeRio.Views.Windows {
    public partial class LoginWindow : Window {
        public LoginWindow() {
            InitializeComponent();
            EnvInfoLabel.Visibility = Constants.GENERAL.IS_STAGE ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Opens the sign-in page in the default browser, then quits, because the session comes
        /// back later through the protocol link.
        /// </summary>
        private void OnSignInButtonClick(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo() {
                FileName = Constants.URL.LOGIN_URL,
                UseShellExecute = true
            });
            App.Current.Shutdown();
        }
    }
}
