/*
 * Records one input event with its time, position, event code, key and GUI element; ToString
 * prints the first five as an indented bracketed row.
 */
namespace SymeRio.Models.Interactions;

public class InputEvent
{
    public long Time { get; set; }
    public int X { get; set; }
    public int Y { get; set; }

    public int Event { get; set; }

    public string Key { get; set; }

    public InputEventGuiElement Element { get; set; }

    public override string ToString()
    {
        return $"  [{Time}, {X}, {Y}, {this.Event}, {Key}]";
    }
}
