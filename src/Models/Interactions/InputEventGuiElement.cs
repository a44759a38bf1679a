namespace SymeRio.Models.Interactions;

/// <summary>
/// The UI Automation element under a click or focused at a key: its name, control type and the
/// top-left corner of its bounds. Fields stay empty when no element could be read.
/// </summary>
public class InputEventGuiElement
{
    public string? Name { get; set; }
    public string? ControlType { get; set; }
    public InputEventGuiElementRect Rect { get; set; } = new();

    /// <summary>
    /// Copies Rect too, so changing the copy's position leaves the original as it was.
    /// </summary>
    public InputEventGuiElement Clone() => new()
    {
        Name = Name,
        ControlType = ControlType,
        Rect = new() { Left = Rect.Left, Top = Rect.Top }
    };
}

public class InputEventGuiElementRect
{
    public int Left { get; set; }
    public int Top { get; set; }
}
