/*
 * Response shape read from JSON with explicit property names: a uid, a string-to-string files map,
 * per-file upload items and an editor URL.
 */
using System.Text.Json.Serialization;

namespace SymeRio.Models.Upload;

internal class CreateScreenRecordingResponse
{
    [JsonPropertyName("uid")]
    public string Uid { get; set; }

    [JsonPropertyName("files")]
    public Dictionary<string, string> Files { get; set; }

    [JsonPropertyName("uploads")]
    public List<RecordingUploadItem> Uploads { get; set; }

    [JsonPropertyName("openEditorUrl")]
    public string OpenEditorUrl { get; set; }
}
