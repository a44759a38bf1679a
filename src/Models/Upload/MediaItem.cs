/*
 * Describes one recording file: its name, byte size and optional metadata. The type string is the
 * description text of the given FileType value.
 */
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Models.Upload.MetaData;

namespace SymeRio.Models.Upload;

public class MediaItem
{
    public long filesize { get; set; }
    public string filename { get; init; }
    public string type { get; set; }
    public BaseMetadata? Metadata { get; init; }


    public MediaItem(string filename, FileType fileType, BaseMetadata? metadata = null)
    {
        this.filename = filename;
        Metadata = metadata;
        type = EnumHelper.GetEnumDescription(fileType);
    }
}
