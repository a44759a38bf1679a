/*
 * Shows version and build-environment text, or runs an update check, reporting the result in one
 * label. When an update is found, it hides the recorder window and opens the update-available
 * window with the update info.
 */
using SymeRio.Managers;
using SymeRio.Services;
using Velopack;
using System.Windows;
using System.Windows.Input;

namespace SymeRio.Views.Windows;
public partial class CheckUpdateWindow : Window
{
    /// <summary>
    /// Result of the last check; null when no update is available.
    /// </summary>
    UpdateInfo _update;
    public CheckUpdateWindow()
    {
        InitializeComponent();
    }

    public void ShowAbout()
    {
        var versionText = $"Version: {AppUpdateManager.GetCurrentAppVersion()}\n";
        versionText += $"\n© SymeRio 2023-{DateTime.Now.Year}";
        var env = "";
        if (Constants.GENERAL.IS_STAGE)
        {
            // Each flag appends a tag with a leading space, so with both set the line reads "
            // STAGE (Dev Mode)"; with neither, no environment line is added.
            env += " STAGE";
        }
        if (AppUpdateManager.IsDevMode)
        {
            env += " (Dev Mode)";
        }

        InfoLabel.Text = string.IsNullOrEmpty(env) ? versionText : $"{versionText}\n{env}";
    }

    public void CheckUpdates()
    {
        InfoLabel.Text = "Please wait, checking updates...";
        // Queued on the dispatcher so CheckUpdates returns right after setting the wait message.
        Dispatcher.BeginInvoke(() => RunUpdateCheck());
    }

    async void RunUpdateCheck()
    {
        // async void, so any exception from the check is caught here and shown as the failure
        // message.
        try
        {
            _update = await AppUpdateManager.CheckUpdate(true);
            if (_update != null)
            {
                InfoLabel.Text = "New version available!";
                WindowManager.ShowWindow<UpdateAvailableWindow>(WindowManager.HideWindow<RecorderWindow>()).PrepareUpdate(_update);
            }
            else
            {
                InfoLabel.Text = "No new version is available,\nyou are using the latest version.";
            }
        }
        catch (Exception)
        {
            InfoLabel.Text = "Failed to check version information";
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }
}
