/*
 * Holds a microphone's display name and GUID string, both set at construction.
 */
namespace SymeRio.Models;

public class Microphone
{
    public string DisplayName { get; init; }
    public string Guid { get; init; }

    public Microphone(string displayName, string guid)
    {
        DisplayName = displayName;
        Guid = guid;
    }
}
