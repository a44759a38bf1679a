using System.ComponentModel;

namespace SymeRio.Enums;

/// <summary>
/// The description is the type written into each uploaded file's entry.
/// </summary>
public enum FileType
{
    [Description("video")] Video,
    [Description("audio")] Audio,
    [Description("mouse_path")] MousePath,
    [Description("input_events")] InputEvents,
    [Description("cursor")] Cursor,
    [Description("preview")] Preview,
    [Description("screenshot")] Screenshot,
}
