/*
 * Pairs a GUID with an integer index and round-trips them through the text "guid;index".
 * FromString returns null for null or empty input.
 */
namespace SymeRio.Models;

internal class AudioInputDevice
{
    public Guid Guid { get; set; }
    public int Index { get; set; }

    public static AudioInputDevice? FromString(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return null;
        }

        string[] parts = input.Split(';');
        return new AudioInputDevice() { Guid = Guid.Parse(parts[0]), Index = int.Parse(parts[1]) };
    }

    public override string ToString()
    {
        return $"{Guid};{Index}";
    }
}
