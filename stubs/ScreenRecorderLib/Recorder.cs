// Stand-in for the ScreenRecorderLib screen-capture engine, a native device and renderer
// dependency that is not rebuilt here: only the members the recorder calls. It captures nothing;
// Stop writes a placeholder file at the recording path, so saving and uploading still find a file.
namespace ScreenRecorderLib;

public class Recorder
{
    private string? _path;

    public event EventHandler<RecordingCompleteEventArgs>? OnRecordingComplete;
    public event EventHandler<RecordingFailedEventArgs>? OnRecordingFailed;

    public static Recorder CreateRecorder(RecorderOptions options) => new();

    public void Record(string path) => _path = path;

    public void Pause() { }

    public void Resume() { }

    public void Stop()
    {
        if (_path == null)
        {
            OnRecordingFailed?.Invoke(this, new RecordingFailedEventArgs("Not recording."));
            return;
        }
        File.WriteAllText(_path, "placeholder: the screen-capture engine is a stand-in here");
        _path = null;
        OnRecordingComplete?.Invoke(this, new RecordingCompleteEventArgs());
    }
}

public class RecordingCompleteEventArgs : EventArgs { }

public class RecordingFailedEventArgs(string error) : EventArgs
{
    public string Error { get; } = error;
}

public class RecorderOptions
{
    public SourceOptions? SourceOptions { get; set; }
    public OutputOptions? OutputOptions { get; set; }
    public AudioOptions? AudioOptions { get; set; }
    public MouseOptions? MouseOptions { get; set; }
}

public class SourceOptions
{
    public List<RecordingSourceBase> RecordingSources { get; set; } = [];
}

public abstract class RecordingSourceBase { }

/// <summary>A monitor, by its device name such as \\.\DISPLAY1.</summary>
public class DisplayRecordingSource(string deviceName) : RecordingSourceBase
{
    public string DeviceName { get; } = deviceName;
}

public class WindowRecordingSource(IntPtr handle) : RecordingSourceBase
{
    public IntPtr Handle { get; } = handle;
}

public class OutputOptions
{
    /// <summary>The part of the source that is recorded, relative to the source.</summary>
    public ScreenRect? SourceRect { get; set; }
}

public class ScreenRect(double left, double top, double width, double height)
{
    public double Left { get; } = left;
    public double Top { get; } = top;
    public double Width { get; } = width;
    public double Height { get; } = height;
}

public class AudioOptions
{
    public bool IsAudioEnabled { get; set; }
}

public class MouseOptions
{
    public bool IsMousePointerEnabled { get; set; }
}
