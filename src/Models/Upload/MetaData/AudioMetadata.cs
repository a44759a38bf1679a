/*
 * Audio file metadata; the recorder fills Duration with milliseconds.
 */
namespace SymeRio.Models.Upload.MetaData;

internal class AudioMetadata : BaseMetadata
{
    public double Duration { get; set; }
}
