/*
 * Code-behind for the always-on-top recorder window, which restores its saved position and option
 * checkboxes and lets the user choose what to record: an area, a window or a display. The choice
 * comes either from an overlay or from a context menu. Every choice ends in OverlayClosed, which
 * stores it in _selectedRecordingSource, hides the window and then either starts a countdown or
 * calls StartRecording directly. A cancelled countdown clears the choice and shows the recorder
 * again. Settings are written straight onto the shared AppSettings object. The first Loaded event
 * in the process also runs an update check, and a found update hands control to
 * UpdateAvailableWindow.
 */
using SymeRio.Constants;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.Http;
using SymeRio.Managers;
using SymeRio.Models;
using SymeRio.Models.Action;
using SymeRio.Models.Settings;
using SymeRio.Services;
using SymeRio.ViewModels;
using SymeRio.Views.Windows.Selection;
using Velopack;

namespace SymeRio.Views.Windows
{
    public partial class RecorderWindow
    {
        /// <summary>
        /// Static, so it is shared by every RecorderWindow instance and the update check runs at
        /// most once per process.
        /// </summary>
        private static bool isUpdateCheckExecuted;
        /// <summary>
        /// Set in OverlayClosed and read by StartRecording; it is reset to null when the overlay
        /// returns nothing or the countdown does not succeed.
        /// </summary>
        private RecordingSourceSelection? _selectedRecordingSource;
        private RecorderWindowViewModel _viewModel { get; set; }
        /// <summary>
        /// Settings changed anywhere in this class are written onto this object, which comes from
        /// SettingsManager.Settings.
        /// </summary>
        private AppSettings _appSettings = SettingsManager.Settings;

        private RecorderWindow()
        {
            InitializeComponent();
            Topmost = true;
            // The cast relies on the XAML giving the window a RecorderWindowViewModel as its
            // DataContext; any other type throws here.
            _viewModel = (RecorderWindowViewModel)DataContext;
            Closed += RecorderWindow_Closed;
            // Hiding the window also raises this event, so hiding it with the close button or by
            // starting a capture stores its last position.
            IsVisibleChanged += RecorderWindow_IsVisibleChanged;

            SetWindowPosition();
            AddContextMenuForDisplayButton();

                
            // Outside stage builds the debug toggle is hidden, but its checked state is still
            // loaded from settings below.
            if (!GENERAL.IS_STAGE)
                DebugMode.Visibility = Visibility.Collapsed;


            MuteNotification.IsChecked = _appSettings.MuteNotification;
            HideDesktopIcons.IsChecked = _appSettings.HideDesktopIcons;


            DebugMode.IsChecked = _appSettings.DebugMode;

            // Set timers checkbox
            string countDown = _appSettings.CountDownDuration.ToString();
            // Menu item tags are compared as strings with the saved duration, so a saved 5 checks
            // the item whose Tag is "5"; if no tag matches, no item is checked.
            var currentTimeSelector = TimeContextMenu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Tag.ToString() == countDown);
            if (currentTimeSelector != null)
            {
                currentTimeSelector.IsChecked = true;
            }



            AudioControl.SelectedMicrophoneGuid = _appSettings.SelectedMicrophone;

            // Every microphone change is copied into the settings at once, so StartRecording and
            // the next session both see it.
            AudioControl.OnMicrophoneChanged += (sender, e) =>
            {
                _appSettings.SelectedMicrophone = AudioControl.SelectedMicrophoneGuid;
            };

            // Starts empty and is filled each time it opens (see SelectWindowContextMenu_Opened),
            // so the window list is current.
            SelectWindowButton.ContextMenu = new ContextMenu();
            SelectWindowButton.ContextMenu.Opened += SelectWindowContextMenu_Opened;
            SettingsButton.ContextMenu.Closed += (sender, e) => Keyboard.ClearFocus();

           
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before the await, so a second Loaded event during a slow check does
            // not start another one.
            if (!isUpdateCheckExecuted)
            {
                isUpdateCheckExecuted = true;
                await CheckForUpdatesAsync();
            }
        }

        private async Task CheckForUpdatesAsync()
        {
           


            // Any failure of the update check is swallowed, and the recorder stays usable without
            // the update.
            try
            {


                var updateInfo = await AppUpdateManager.CheckUpdate(true);

                if (updateInfo != null)
                {
                    InitiateAppUpdate(updateInfo);
                }
            }
            catch (Exception)
            {
            }
        }

        public void InitiateAppUpdate(UpdateInfo updateInfo)
        {
            // The recorder is hidden while the update window is shown with this window as owner;
            // closing UpdateAvailableWindow shows the recorder again.
            WindowManager.HideWindow<RecorderWindow>();
            WindowManager.ShowWindow<UpdateAvailableWindow>(this)
                .PrepareUpdate(updateInfo);
        }

        /// <summary>
        /// The recorder stays shown only for a session the server accepts; otherwise it is hidden
        /// and the sign-in window opens. An expired session is deleted first, and any other
        /// failure is shown.
        /// </summary>
        public async void InitiateLogin(string? sessionId)
        {
            // A null or empty session skips authentication and goes straight to the sign-in window
            // below.
            if (!string.IsNullOrEmpty(sessionId))
            {
                var authResult = await HttpHelper.Authenticate(sessionId);
                if (authResult.Status == AuthStatus.Success)
                    return;

                if (authResult.Status == AuthStatus.SessionExpired)
                    CredentialManagerHelper.DeleteCredential();
                else
                    MessageBox.Show(authResult.ErrorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached for a missing, expired or rejected session; only Success returns early
            // above.
            Hide();
            WindowManager.ShowWindow<LoginWindow>();
        }


        private void SetWindowPosition()
        {
            var recorderWindowPos = _appSettings.MainWindowPos;

            // The saved spot is used only when both coordinates are above zero; a null value, (0,
            // 300) or a negative X all fall back to bottom-centre alignment.
            if (recorderWindowPos?.X > 0 && recorderWindowPos?.Y > 0)
            {
                Left = recorderWindowPos.Value.X;
                Top = recorderWindowPos.Value.Y;
            }
            else
            {
                WindowHelper.AlignWindowToBottomCenter(this);
            }
        }
        private void RecorderWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The current Left and Top are stored each time the window is shown or hidden.
            _appSettings.MainWindowPos = new Point() { X = this.Left, Y = this.Top };
        }
        private void RecorderWindow_Closed(object? sender, EventArgs e)
        {
            _appSettings.MainWindowPos = new Point() { X = this.Left, Y = this.Top };
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing only hides the window and any open overlay; the window object stays alive
            // for reuse.
            OverlayWindowManager.HideOverlayWindow();
            this.Hide();
        }
        private void Duration_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MarkSelectedTimeMenuItem(sender as MenuItem);

            // The Tag must be an integer string; the parsed seconds become the countdown that
            // OverlayClosed reads.
            var duration = int.Parse((sender as MenuItem).Tag.ToString());
            _appSettings.CountDownDuration = duration;
        }

        private void MarkSelectedTimeMenuItem(MenuItem item)
        {
            if (item != null)
            {
                // Unchecking every sibling under the parent menu item before checking this one
                // keeps a single timer selected, like radio buttons.
                var selectorItems = (item.Parent as MenuItem).Items;
                foreach (var i in selectorItems)
                {
                    var mi = i as MenuItem;
                    if (mi != null)
                    {
                        mi.IsChecked = false;
                    }
                }

                item.IsChecked = true;
            }
        }
        private void AddContextMenuForDisplayButton()
        {
            var contextMenu = new ContextMenu();

            foreach (var monitorInfo in MonitorHelper.GetMonitors())
            {
                var menuItem = new MenuItem();
                menuItem.Tag = monitorInfo;
                // The header drops the first four characters of the device name; for example, a
                // 12-character name shows its last 8.
                menuItem.Header = monitorInfo.DeviceName.Substring(4, monitorInfo.DeviceName.Length - 4);
                menuItem.Click += SelectDisplayContextMenuItem_Click;
                contextMenu.Items.Add(menuItem);
            }

            SelectDisplayButton.ContextMenu = contextMenu;
        }
        private void SelectDisplayContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItemSender = (MenuItem)sender;
            if (menuItemSender.Header != null)
            {
                var monitorInfo = menuItemSender.Tag as MonitorInfo;
                if (monitorInfo != null)
                {
                    var selectedScreen = MonitorHelper.GetScreenByDeviceName(monitorInfo.DeviceName);

                    // A menu choice skips the overlay and goes through OverlayClosed, with the
                    // same screen given as both the selected screen and the owner screen.
                    OverlayClosed(null, new RecordingSourceSelection() { Type = RecordingType.Display, SelectedScreen = selectedScreen, OwnerScreen = selectedScreen });
                }
            }
        }
        private void SelectWindowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Cleared on every opening so windows from earlier openings do not pile up.
            SelectWindowButton.ContextMenu.Items.Clear();

            var windows = WindowEnumerationHelper.GetWindows();

            foreach (var window in windows)
            {
                var windowIcon = IconHelper.GetWindowIcon(window.Hwnd);

                var menuItem = new MenuItem
                {
                    Tag = window.Hwnd,
                    Icon = windowIcon,
                    Header = window.Title
                };

                menuItem.Click += SelectWindowContextMenuItem_Click;

                SelectWindowButton.ContextMenu.Items.Add(menuItem);
            }
        }

        private void SelectWindowContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItemSender = sender as MenuItem;
            if (menuItemSender != null)
            {
                // The handle stored in Tag is turned back into an IntPtr through its string form;
                // a zero handle is ignored.
                var handle = IntPtr.Parse(menuItemSender.Tag.ToString());

                if (handle != IntPtr.Zero)
                {
                    OverlayClosed(null, new RecordingSourceSelection() { Type = RecordingType.Window, SelectedWindowHwnd = handle, OwnerScreen = MonitorHelper.GetScreenByWindowHandle(handle) });
                }
            }
        }

        private void SelectAreaButton_Click(object sender, RoutedEventArgs e)
        {
            // Any open overlay is closed first, so clicking while area mode is not active simply
            // dismisses the current overlay.
            OverlayWindowManager.HideOverlayWindow();
            if (_viewModel.AreaActive)
            {
                OverlayWindowManager.ShowOverlayWindow<SelectAreaOverlayWindow>(OverlayClosed);
            }
        }

        private void SelectWindowButton_Click(object sender, RoutedEventArgs e)
        {
            OverlayWindowManager.HideOverlayWindow();
            if (_viewModel.WindowActive)
            {
                OverlayWindowManager.ShowOverlayWindow<SelectWindowOverlayWindow>(OverlayClosed);
            }
        }
        private void SelectDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            OverlayWindowManager.HideOverlayWindow();
            if (_viewModel.DisplayActive)
            {
                OverlayWindowManager.ShowOverlayWindow<SelectMonitorOverlayWindow>(OverlayClosed);
            }
        }

        /// <summary>
        /// Shared end point for all three overlays and both context menus; a null result means the
        /// selection was cancelled.
        /// </summary>
        private void OverlayClosed(object? sender, RecordingSourceSelection captureSelectionResult)
        {
            Keyboard.ClearFocus();
            // Every selection mode is switched off whether the result is a selection or a cancel.
            _viewModel.DeactivateAll();

            if (captureSelectionResult == null)
            {
                _selectedRecordingSource = null;
                return;
            }

            _selectedRecordingSource = captureSelectionResult;

            if (captureSelectionResult.Type == RecordingType.Window)
            {
                // Only window recordings get the black backdrop behind the target; it is removed
                // again if the countdown does not succeed.
                BlackOverlayWindow.ShowOverlayBehind(captureSelectionResult);
            }

            var countDownDuration = _appSettings.CountDownDuration;
            // With a duration of 3, the countdown window is shown and CountDownWindow_Closed is
            // called when it ends; with 0 or less, recording starts at once.
            if (countDownDuration > 0)
            {
                var countDownWindow = WindowManager.ShowWindow<CountDownWindow>(this);
                countDownWindow.StartCountDown(countDownDuration, CountDownWindow_Closed);
            }
            else
            {
                StartRecording();
            }

            // The recorder hides in both branches after the countdown or capture-control window
            // has been opened with it as owner.
            this.Hide();
        }

        private void CountDownWindow_Closed(CloseResult countDownResult)
        {
            if (countDownResult.Succeeded)
            {
                StartRecording();
            }
            else
            {
                BlackOverlayWindow.HideOverlay();
                // After a cancelled countdown the recorder reappears, owned by the window that
                // sent the result.
                WindowManager.ShowWindow<RecorderWindow>(countDownResult.Sender);
                _selectedRecordingSource = null;
            }
        }

        private void StartRecording()
        {
            // Depends on _selectedRecordingSource, so it is only called after OverlayClosed has
            // stored a selection.
            var videoRecording = VideoRecordingHelper.BuildVideoRecording(_selectedRecordingSource, AudioControl.SelectedMicrophoneGuid, _appSettings);
            var captureControlWindow = WindowManager.ShowWindow<CaptureControlWindow>(this);
            captureControlWindow.StartRecording(videoRecording);
        }


        private void OpenContextMenuClick(object sender, RoutedEventArgs e)
        {
            SettingsButton.ContextMenu.IsOpen = true;
        }
        private void OptionMenuItemClick(object sender, RoutedEventArgs e)
        {

            // Option menu items are named after AppSettings properties, so clicking the item named
            // MuteNotification writes its IsChecked value to _appSettings.MuteNotification through
            // reflection.
            MenuItem menuItem = sender as MenuItem;
            string property = menuItem.Name;
            if (menuItem != null && property != null)
            {
                PropertyInfo[] properties = _appSettings.GetType().GetProperties();
                foreach (var item in properties)
                {
                    if (item.Name == property)
                    {
                        item.SetValue(_appSettings, menuItem.IsChecked);
                    }
                }

            }
        }

        private void AudioControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key press is marked handled during the preview pass, so no key reaches the
            // audio control.
            e.Handled = true;
        }

    }
}
