/*
 * Image metadata with size, plus an optional time and category.
 */
namespace SymeRio.Models.Upload.MetaData;

internal class ImageMetadata : BaseMetadata
{
    public int Width { get; set; }
    public int Height { get; set; }
    public int? Time { get; set; }
    public string? Category { get; set; }
}
