/*
 * Metadata for a cursor image: its size, numeric id and hotspot position.
 */
namespace SymeRio.Models.Upload.MetaData;

internal class CursorMetadata : BaseMetadata
{
    public int Width { get; set; }
    public int Height { get; set; }
    public int Id { get; set; }
    public int HotspotX { get; set; }
    public int HotspotY { get; set; }
}
