/*
 * Plain data for a workspace: identifier, name, timestamps, role string and member count.
 */
namespace SymeRio.Models.Upload;

internal class Workspace
{
    public string uid { get; set; }
    public string name { get; set; }
    public DateTime createdAt { get; set; }
    public DateTime updatedAt { get; set; }
    public string role { get; set; }
    public int memberCount { get; set; }
}
