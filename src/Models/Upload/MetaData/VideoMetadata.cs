/*
 * Video file metadata. Recorder info, recording type, source size, DPI-scaled capture size and
 * scale are fixed at creation; Duration is filled in later.
 */
namespace SymeRio.Models.Upload.MetaData;

public class VideoMetadata: BaseMetadata
{
    public RecorderMetadata Recorder { get; init; }
    public string RecordingType { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public int CaptureWidth { get; init; }
    public int CaptureHeight { get; init; }
    public double ScaleFactor { get; init; }
    public int Duration { get; set; }
}
