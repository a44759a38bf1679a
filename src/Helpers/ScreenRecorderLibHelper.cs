using ScreenRecorderLib;
using SymeRio.Enums;
using SymeRio.UnifiedRecorder;

namespace SymeRio.Helpers;

public static class ScreenRecorderLibHelper
{
    /// <summary>
    /// A display by its device name, a window by its handle, an area as a rect on its owner
    /// screen. The engine records no audio (the microphone is recorded on its own) and draws the
    /// cursor only in developer mode with DeveloperEnableCursorOnVideo.
    /// </summary>
    public static RecorderOptions BuildScreenRecorderLibOptions(VideoRecording videoRecording)
    {
        var source = videoRecording.RecordingSource;
        var area = source.SelectedArea;
        RecordingSourceBase recordingSource = source.Type switch
        {
            RecordingType.Window => new WindowRecordingSource(source.SelectedWindowHwnd),
            RecordingType.Area => new DisplayRecordingSource(source.OwnerScreen.DeviceName),
            _ => new DisplayRecordingSource(source.SelectedScreen.DeviceName),
        };

        return new RecorderOptions
        {
            SourceOptions = new SourceOptions { RecordingSources = [recordingSource] },
            OutputOptions = source.Type == RecordingType.Area
                ? new OutputOptions { SourceRect = new ScreenRect(area.X, area.Y, area.Width, area.Height) }
                : null,
            AudioOptions = new AudioOptions { IsAudioEnabled = false },
            MouseOptions = new MouseOptions { IsMousePointerEnabled = videoRecording.DeveloperEnableCursorOnVideo },
        };
    }
}
