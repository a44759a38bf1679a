/*
 * Pairs a file name with the upload URL read from JSON.
 */
using System.Text.Json.Serialization;

namespace SymeRio.Models.Upload;

internal class RecordingUploadItem
{
    [JsonPropertyName("filename")]
    public string Filename { get; set; }

    [JsonPropertyName("uploadUrl")]
    public string UploadUrl { get; set; }
}
