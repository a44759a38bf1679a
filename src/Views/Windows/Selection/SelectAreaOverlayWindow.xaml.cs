using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Models.Action;
using SymeRio.Views.Selection;
using Forms = System.Windows.Forms;

namespace SymeRio.Views.Windows.Selection;

/// <summary>
/// Covers the screen under the cursor; the user drags a rectangle on it and confirms with the
/// start button or Enter.
/// </summary>
public partial class SelectAreaOverlayWindow : Window, ISelectOverlayWindow
{
    public event EventHandler<RecordingSourceSelection?>? OnOverlayClosed;

    /// <summary>
    /// Starts as cancelled, so any close other than the start button reports null.
    /// </summary>
    private bool _cancelled = true;
    private readonly Forms.Screen _ownerScreen = Forms.Screen.FromPoint(Forms.Cursor.Position);
    private Point _dragStart;
    private Rect _area = Rect.Empty;

    public SelectAreaOverlayWindow()
    {
        InitializeComponent();

        // Placed in physical pixels once the handle exists, before the window is first drawn.
        SourceInitialized += (sender, e) =>
        {
            var bounds = _ownerScreen.Bounds;
            WindowHelper.SetWindowBoundsDpiIndependent(this.GetWindowHandle(), new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height));
        };
        Closing += Window_BeforeClose;
    }

    /// <summary>
    /// The area goes out relative to the owner screen in physical pixels, which is how
    /// VideoRecording adds it to the screen's bounds. PointToScreen converts from this window's
    /// DIPs with its DPI scale.
    /// </summary>
    private void Window_BeforeClose(object? sender, EventArgs e)
    {
        RecordingSourceSelection? areaSelection = null;

        if (!_cancelled)
        {
            var area = new Rect(PointToScreen(_area.TopLeft), PointToScreen(_area.BottomRight));
            area.Offset(-_ownerScreen.Bounds.X, -_ownerScreen.Bounds.Y);

            areaSelection = new()
            {
                Type = RecordingType.Area,
                SelectedArea = new Rect(Math.Round(area.X), Math.Round(area.Y), Math.Round(area.Width), Math.Round(area.Height)),
                SelectedScreen = _ownerScreen,
                OwnerScreen = _ownerScreen
            };
        }

        OnOverlayClosed?.Invoke(this, areaSelection);
    }

    public void HandleEscapePressed()
    {
        _cancelled = true;
        Close();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _dragStart = e.GetPosition(this);
        UpdateArea(_dragStart);
        SelectionRect.Visibility = Visibility.Visible;
        CaptureMouse();
    }

    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
        if (IsMouseCaptured)
            UpdateArea(e.GetPosition(this));
    }

    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (IsMouseCaptured)
            ReleaseMouseCapture();
    }

    /// <summary>
    /// The area is kept inside this window, so it stays on the owner screen. The start button is
    /// enabled only while the area is not empty.
    /// </summary>
    private void UpdateArea(Point dragEnd)
    {
        _area = Rect.Intersect(new Rect(_dragStart, dragEnd), new Rect(RenderSize));

        Canvas.SetLeft(SelectionRect, _area.X);
        Canvas.SetTop(SelectionRect, _area.Y);
        SelectionRect.Width = _area.Width;
        SelectionRect.Height = _area.Height;
        StartButton.IsEnabled = _area.Width > 0 && _area.Height > 0;
    }

    private void StartRecordingButton_Click(object sender, RoutedEventArgs e)
    {
        _cancelled = false;
        Close();
    }
}
