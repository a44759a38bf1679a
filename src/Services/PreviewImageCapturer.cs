using SymeRio.Enums;
using SymeRio.Models.Upload;
using SymeRio.UnifiedRecorder;

namespace SymeRio.Services;

/// <summary>
/// Preview images of the recorded area: preview_1.png at the start and preview_2.png at the stop.
/// Both run on the UI thread while no input is being handled, so they never meet a screenshot.
/// </summary>
internal class PreviewImageCapturer(VideoRecording videoRecording)
{
    private int _count;

    public void Start() => TakePreview();

    public void Stop() => TakePreview();

    private void TakePreview()
    {
        var filename = VideoRecording.FILENAME_PREFIX_PREVIEW + ++_count + ".png";
        var metadata = ScreenshotImageCapturer.SaveSourceImage(videoRecording, filename, videoRecording.DpiScale);
        videoRecording.MediaItems.Add(new MediaItem(filename, FileType.Preview, metadata));
    }
}
