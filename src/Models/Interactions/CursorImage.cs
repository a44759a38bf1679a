/*
 * Holds a captured cursor bitmap with its size, hotspot and id, and copies everything except the
 * bitmap into upload metadata.
 */
using System.Drawing;
using SymeRio.Models.Upload.MetaData;

namespace SymeRio.Models.Interactions;

internal class CursorImage
{
    public Bitmap Bitmap { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }

    public int HotspotX { get; init; }
    public int HotspotY { get; init; }
    /// <summary>
    /// Unlike the other properties, CursorId can still be changed after construction.
    /// </summary>
    public int CursorId { get; set; }


    public CursorImage(Bitmap bitmap, int hotspotX, int hotspotY, int cursorId)
    {
        Bitmap = bitmap;
        // Width and Height are read from the bitmap here, so a null bitmap throws.
        Width = bitmap.Width;
        Height = bitmap.Height;
        HotspotX = hotspotX;
        HotspotY = hotspotY;
        CursorId = cursorId;
    }

    public CursorMetadata BuildMetadata() => new CursorMetadata()
    {
        Width = Width,
        Height = Height,
        HotspotX = HotspotX,
        HotspotY = HotspotY,
        Id = CursorId
    };
};
