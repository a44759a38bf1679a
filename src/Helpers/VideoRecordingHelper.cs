using SymeRio.Models.Action;
using SymeRio.Models.Settings;
using SymeRio.UnifiedRecorder;

namespace SymeRio.Helpers;

public static class VideoRecordingHelper
{
    /// <summary>
    /// An empty or null microphone id gives a recording without audio.
    /// </summary>
    public static VideoRecording BuildVideoRecording(RecordingSourceSelection selection, string? micGuid, AppSettings settings) =>
        new(selection, micGuid!, settings);
}
