using System.Drawing;
using System.Drawing.Imaging;
using SymeRio.Enums;
using SymeRio.Models.Interactions;
using SymeRio.Models.Upload;
using SymeRio.Models.Upload.MetaData;
using SymeRio.UnifiedRecorder;

namespace SymeRio.Services;

/// <summary>
/// Screenshots of the recorded area at clicks, saved as screenshot_N.png.
/// </summary>
internal class ScreenshotImageCapturer(VideoRecording videoRecording)
{
    private int _count;

    /// <summary>
    /// Draws the cursor at its screen position and returns the written file's path.
    /// </summary>
    public string TakeScreenshot(int time, int cursorScreenX, int cursorScreenY, double dpiScale, CursorImage cursor, string category)
    {
        var filename = VideoRecording.FILENAME_PREFIX_SCREENSHOT + ++_count + ".png";
        var metadata = SaveSourceImage(videoRecording, filename, dpiScale, cursor, cursorScreenX, cursorScreenY);
        metadata.Time = time;
        metadata.Category = category;
        videoRecording.MediaItems.Add(new MediaItem(filename, FileType.Screenshot, metadata));
        return videoRecording.BaseDir + filename;
    }

    /// <summary>
    /// Copies the recorded area from the screen into the recording folder as PNG, scaled down by
    /// the DPI scale to the video's size so it matches the event coordinates.
    /// </summary>
    internal static ImageMetadata SaveSourceImage(VideoRecording videoRecording, string filename, double dpiScale,
        CursorImage? cursor = null, int cursorScreenX = 0, int cursorScreenY = 0)
    {
        var rect = videoRecording.SourceRect;
        using var bitmap = new Bitmap((int)rect.Width, (int)rect.Height);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.CopyFromScreen((int)rect.X, (int)rect.Y, 0, 0, bitmap.Size);
            if (cursor != null)
                graphics.DrawImage(cursor.Bitmap, cursorScreenX - (int)rect.X - cursor.HotspotX,
                    cursorScreenY - (int)rect.Y - cursor.HotspotY, cursor.Width, cursor.Height);
        }

        using var scaled = new Bitmap(bitmap, (int)(rect.Width / dpiScale), (int)(rect.Height / dpiScale));
        scaled.Save(videoRecording.BaseDir + filename, ImageFormat.Png);
        return new ImageMetadata { Width = scaled.Width, Height = scaled.Height };
    }
}
