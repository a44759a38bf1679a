/*
 * Records one mouse move with its time, position and cursor, printed by ToString as a bracketed
 * row.
 */
namespace SymeRio.Models.Interactions;

internal class MouseMoveEvent
{
    public long Time { get; set; }
    public int X { get; set; }
    public int Y { get; set; }

    public int Cursor { get; set; }

    public override string ToString()
    {
        return $"[{Time}, {X}, {Y}, {Cursor}]";
    }
}
