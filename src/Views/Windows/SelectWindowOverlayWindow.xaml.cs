/*
 * Lets the user pick a top-level window to record by hovering over it. A 100 ms timer matches the
 * cursor against a window list captured once at construction, and when the match changes it moves
 * this overlay onto that window and shows the window's title, size and icon. A resolution context
 * menu and a custom width/height form resize the picked window in place. Closing the overlay
 * always raises OnOverlayClosed, with a window selection only when the start button closed it and
 * null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeRio.Controls;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.WinApi;
using SymeRio.Models;
using SymeRio.Models.Action;
using SymeRio.Models.Settings;
using SymeRio.Services;
using SymeRio.Views.Selection;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Drawing.Point;

namespace SymeRio.Views.Windows;

public partial class SelectWindowOverlayWindow : Window, ISelectOverlayWindow
{
    /// <summary>
    /// Elapsed runs on a thread-pool thread, so UpdateSelectedWindow does its matching off the UI
    /// thread and hands all control updates to the Dispatcher.
    /// </summary>
    private System.Timers.Timer _cursorPositionTimer { get; set; }
    public event EventHandler<RecordingSourceSelection?>? OnOverlayClosed;

    /// <summary>
    /// Starts true so that any close except the start button, such as Escape or the window's own
    /// close, reports no selection.
    /// </summary>
    private bool _cancelled = true;
    private nint _thisHwnd { get; set; }
    /// <summary>
    /// Handle of the window currently shown under the overlay; it is the window that gets resized
    /// and the one a confirmed selection returns.
    /// </summary>
    private nint _focusedWindowhwnd { get; set; }
    private List<WindowInfo> _windowList { get; set; }
    private ContextMenu _resolutionContextMenu { get; set; }
    private ContextMenuManager _contextMenuService { get; set; }

    private SelectWindowOverlayWindow()
    {
        InitializeComponent();

        _windowList = WindowEnumerationHelper.GetWindows();

        // Preselects the first listed window before the cursor has moved, so the overlay has a
        // target and a size as soon as it appears.
        UpdateSelectedWindow(enforceSelection: true);

        _contextMenuService = new();

        _contextMenuService.ResolutionClicked += ContextMenuService_ResolutionClicked;
        _contextMenuService.RefreshContextMenu += ContextMenuService_RefreshContextMenu;
        _contextMenuService.CustomResolutionClicked += ContextMenuService_CustomResolutionClicked;

        RefreshContextMenu();

        _cursorPositionTimer = new System.Timers.Timer(100);
        _cursorPositionTimer.Elapsed += (sender, e) => UpdateSelectedWindow();
        _cursorPositionTimer.AutoReset = true;
        _cursorPositionTimer.Enabled = true;

        Closing += Window_BeforeClose;

        SourceInitialized += (sender, e) =>
        {
            // The handle exists from SourceInitialized, which Show raises before the preselection
            // queued above runs, so that first update already moves the overlay onto its window.
            _thisHwnd = this.GetWindowHandle();
        };
    }

    private void Window_BeforeClose(object? sender, EventArgs e)
    {
        // Stopped first so that no further ticks retarget the overlay while the selection is being
        // built.
        _cursorPositionTimer.Stop();

        // The owner screen is the monitor under the cursor at closing time, which is not
        // necessarily the one holding the selected window's bounds.
        var selection = !_cancelled
            ? new RecordingSourceSelection
            {
                Type = RecordingType.Window,
                SelectedWindowHwnd = _focusedWindowhwnd,
                OwnerScreen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position)
            }
            : null;

        OnOverlayClosed(this, selection);
    }

    public void HandleEscapePressed()
    {
        _cancelled = true;
        Close();
    }

    private void ContextMenuService_CustomResolutionClicked(object? sender, EventArgs e)
    {
        CustomVisible(true);
    }

    private void RefreshContextMenu()
    {
        _resolutionContextMenu = _contextMenuService.GetContextMenu();
        ResizeButton.ContextMenu = _resolutionContextMenu;
    }

    private void ContextMenuService_RefreshContextMenu(object? sender, EventArgs e)
    {
        RefreshContextMenu();
    }

    private void ContextMenuService_ResolutionClicked(object? sender, Resolution? e)
    {
        if (e != null)
        {
            // Fixed padding is added to the chosen size; for example, a 1280 x 720 choice is
            // passed on as 1296 x 735.
            int invisibleWidth = 16;
            int invisibleHeight = 15;

            // SWP_NOMOVE and SWP_NOZORDER make the position and insert-after arguments ignored, so
            // only the size changes.
            Win32Helper.SetWindowPos(_focusedWindowhwnd,
                IntPtr.Zero,
                0,
                0,
                e.Width + invisibleWidth,
                e.Height + invisibleHeight,
                SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOZORDER);

            Win32Helper.SetForegroundWindow(_thisHwnd);
        }
    }

    private void UpdateSelectedWindow(bool enforceSelection = false)
    {
        Point cursorPosition = System.Windows.Forms.Cursor.Position;
        // The first window in list order whose rectangle holds the cursor wins, so the list order
        // decides between overlapping windows.
        var selectedWindow = _windowList.FirstOrDefault(window => window.WindowRectDpiIndependent.Contains(cursorPosition.X, cursorPosition.Y));

        if (enforceSelection)
        {
            selectedWindow = _windowList.FirstOrDefault();
        }

        if (selectedWindow == null)
        {
            return;
        }

        var windowHwnd = selectedWindow.Hwnd;

        // Skips null handles, the overlay itself and the window already shown, so the UI is only
        // redrawn when the target actually changes.
        if (windowHwnd == IntPtr.Zero || windowHwnd == _thisHwnd || windowHwnd == _focusedWindowhwnd)
        {
            return;
        }

        // This is set on the timer thread before the queued UI work runs, so the next tick already
        // sees the new target.
        _focusedWindowhwnd = selectedWindow.Hwnd;

        Dispatcher.BeginInvoke(() =>
        {
            var moniter = System.Windows.Forms.Screen.FromPoint(cursorPosition);
            _contextMenuService.HandleMonitorResolution(new Size(moniter.Bounds.Width, moniter.Bounds.Height));

            var title = selectedWindow.Title;

            // Titles longer than 50 characters keep their first 50 characters plus an ellipsis.
            if (title.Length > 50)
            {
                title = title.Substring(0, 50) + "...";
            }

            AppNameTb.Text = title;
            var windowRectDpiAware = selectedWindow.WindowRectDpiAware;
            var windowRectDpiIndependent = selectedWindow.WindowRectDpiIndependent;
            // The overlay is placed using the DPI-independent rectangle, while the size shown to
            // the user comes from the DPI-aware one.
            WindowHelper.SetWindowBoundsDpiIndependent(_thisHwnd, windowRectDpiIndependent);

            int width = (int)windowRectDpiAware.Width;
            int height = (int)windowRectDpiAware.Height;

            string resolutionString = $"{width} x {height}";
            ResolutionTb.Text = resolutionString;
            _contextMenuService.ActualResolution = resolutionString;

            iconImg.Source = selectedWindow.Icon;
        });
    }

    private void StartRecordingButton_Click(object sender, RoutedEventArgs e)
    {
        _cancelled = false;
        Close();
    }

    private void CustomVisible(bool visible)
    {
        if (visible)
        {
            CustomControls.Visibility = Visibility.Visible;

            ConfirmBtn.Visibility = Visibility.Visible;
            ResolutionTb.Visibility = Visibility.Hidden;
            ResizeButton.Visibility = Visibility.Hidden;
        }
        else
        {
            CustomControls.Visibility = Visibility.Hidden;

            ConfirmBtn.Visibility = Visibility.Hidden;
            ResolutionTb.Visibility = Visibility.Visible;
            ResizeButton.Visibility = Visibility.Visible;
        }
    }

    private void ResizeButton_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Both mouse-down and click open the menu and prefill the custom fields from the shown
        // size; marking the event handled stops it from bubbling further.
        _resolutionContextMenu.IsOpen = true;

        var res = Resolution.ParseResolutionFromText(ResolutionTb.Text);
        CustomWidthTb.Text = res.Width.ToString();
        CustomHeightTb.Text = res.Height.ToString();

        e.Handled = true;
    }

    private void ResizeButton_Click(object sender, RoutedEventArgs e)
    {
        _resolutionContextMenu.IsOpen = true;

        var res = Resolution.ParseResolutionFromText(ResolutionTb.Text);
        CustomWidthTb.Text = res.Width.ToString();
        CustomHeightTb.Text = res.Height.ToString();

        e.Handled = true;
    }

    private void OnConfirmButtonClick(object sender, MouseButtonEventArgs e)
    {
        // Empty or non-numeric text leaves the window as it is.
        if (!int.TryParse(CustomWidthTb.Text, out var width) || !int.TryParse(CustomHeightTb.Text, out var height))
            return;

        // Unlike the resolution menu, the typed size is applied as it is, with no padding added.
        Win32Helper.SetWindowPos(_focusedWindowhwnd, 
            IntPtr.Zero, 
            0, 
            0, 
            width, 
            height, 
            SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOZORDER);

        Win32Helper.SetForegroundWindow(_thisHwnd);

        // The label shows the typed size rather than a size read back from the window.
        ResolutionTb.Text = $"{width} x {height}";
        CustomVisible(false);
    }
}
