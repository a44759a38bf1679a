namespace SymeRio.Models;

/// <summary>
/// The parts of a ThemedButton's TooltipText "name;modifier;modifier;key".
/// </summary>
public class HotKeyTooltip
{
    public string CommandName { get; set; } = "";
    public string FirstModifier { get; set; } = "";
    public string SecondModifier { get; set; } = "";
    public string HotKeyLetter { get; set; } = "";
}
