/*
 * Request body for a recording: type, title, identifier and media files. GetJson writes camelCase,
 * indented JSON without null properties. Files is never null, so it always appears, even when
 * empty.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SymeRio.Models.Upload;

internal class CreateScreenRecordingRequest
{
    public string Type { get; set; }
    public string Title { get; set; }
    public string UId { get; set; }
    public List<MediaItem> Files { get; } = [];

    public string GetJson()
    {
        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        return JsonSerializer.Serialize(this, jsonOptions);
    }
}
