/*
 * Offers an update handed over by the recorder. PrepareUpdate stores the update and resets the
 * buttons and text. The action button downloads the update with a progress bar and then applies it
 * unless dev mode is on. Any close shows the recorder again.
 */
using Velopack;
using SymeRio.Managers;
using SymeRio.Services;

namespace SymeRio.Views.Windows;

public partial class UpdateAvailableWindow
{
    private UpdateInfo _updateInfo;
    public bool? UpdateState { get; set; } = false;

    public UpdateAvailableWindow()
    {
        InitializeComponent();
        Closed += UpdateAvailableWindow_Closed;
    }

    private void UpdateAvailableWindow_Closed(object? sender, EventArgs e)
    {
       // Runs on every close, whether from Dismiss, the close button or anything else, and brings
       // back the recorder that InitiateAppUpdate hid.
       WindowManager.ShowWindow<RecorderWindow>(this);
    }

    public void PrepareUpdate(UpdateInfo updateInfo)
    {
        bool isDevelopmentBuild = false;

        _updateInfo = updateInfo;

        InfoLabel.Text = "There’s a newer version available.";
        ActionBtn.IsEnabled = true;
        ActionBtn.Content = "Update";
        DismissBtn.IsEnabled = true;
        UpdateProgressLine.Visibility = Visibility.Collapsed;
        
        // isDevelopmentBuild is set to false above, so the Dismiss button is shown.
        DismissBtn.Visibility = isDevelopmentBuild ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void ActionBtnClick(object sender, RoutedEventArgs e)
    {
        // Does nothing until PrepareUpdate has supplied an update.
        if (_updateInfo == null) 
            return;

        ActionBtn.IsEnabled = false;
        DismissBtn.IsEnabled = false;
        UpdateProgressLine.Visibility = Visibility.Visible;

        await AppUpdateManager.DownloadUpdatesAsync(_updateInfo, progress =>
        {
            // Each progress report is queued to the UI thread; the bar's width is a share of the
            // label's width, so 40% of a 200-wide label gives 80.
            Dispatcher.InvokeAsync(() =>
            {
                InfoLabel.Text = $"Downloading update ({progress}%)...";
                UpdateProgressLine.Width = InfoLabel.ActualWidth * progress / 100;
            });
        });
        
        UpdateProgressLine.Visibility = Visibility.Collapsed;
        InfoLabel.Text = "Download ready, click \"Install\" to upgrade!";
        ActionBtn.Content = "Install";
        ActionBtn.IsEnabled = true;
        DismissBtn.IsEnabled = true;

        // In dev mode the window stays on the Install state after downloading; otherwise the
        // update is applied right away.
        if (!AppUpdateManager.IsDevMode)
            AppUpdateManager.ApplyUpdate(_updateInfo);
    }

    private void DismissBtnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
