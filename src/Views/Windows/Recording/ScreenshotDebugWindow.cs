using System.Windows.Media.Imaging;
using SymeRio.Helpers;

namespace SymeRio.Views.Windows.Recording;

/// <summary>
/// Developer aid (DeveloperEnableScreenshotPreview): one window that shows the latest click
/// screenshot while recording. It is kept out of the capture.
/// </summary>
public class ScreenshotDebugWindow : Window
{
    private static ScreenshotDebugWindow? _instance;
    private readonly Image _image = new();

    private ScreenshotDebugWindow()
    {
        Title = "Screenshot preview";
        Width = 480;
        Height = 320;
        Topmost = true;
        ShowActivated = false;
        Content = _image;
        Loaded += (sender, e) => WindowHelper.PreventWindowFromBeingRecorded(this);
        Closed += (sender, e) => _instance = null;
    }

    public static void ShowScreenshotDebugWindow() => (_instance ??= new ScreenshotDebugWindow()).Show();

    public static void ClearImage()
    {
        if (_instance != null)
            _instance._image.Source = null;
    }

    /// <summary>
    /// Called from the input thread, so the image is set on the window's thread. The file is read
    /// at once and not kept open.
    /// </summary>
    public static void LoadImage(string file) => _instance?.Dispatcher.BeginInvoke(() =>
    {
        if (_instance == null)
            return;
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.UriSource = new Uri(file);
        bitmap.EndInit();
        _instance._image.Source = bitmap;
    });
}
