/*
 * Empty base whose JsonDerivedType attributes make System.Text.Json write each subtype's own
 * properties through base references.
 */
using System.Text.Json.Serialization;

namespace SymeRio.Models.Upload.MetaData;

[JsonDerivedType(typeof(AudioMetadata))]
[JsonDerivedType(typeof(CursorMetadata))]
[JsonDerivedType(typeof(ImageMetadata))]
[JsonDerivedType(typeof(VideoMetadata))]
public class BaseMetadata
{
}
