/*
 * Parses width-by-height text into a Resolution, and returns null when no x appears after the
 * first character or the text is five characters or fewer.
 */
namespace SymeRio.Models.Settings;

internal class Resolution
{
    public int Width { get; set; }
    public int Height { get; set; }

    public static Resolution ParseResolutionFromText(string resoultion)
    {
        // resoultion "800x600"

        if (resoultion.IndexOf("x") > 0 && resoultion.Length > 5)
        {
            resoultion.Replace(" ", "");
            string[] xy = resoultion.Split('x');
            // Example: "800x600" gives 800 and 600, and "800x600x2" also gives 800 and 600,
            // because parts after the second are ignored; int.Parse throws on a non-numeric part.
            return new Resolution() { Width = int.Parse(xy[0]), Height = int.Parse(xy[1]) };
        }

        return null;
    }
}
