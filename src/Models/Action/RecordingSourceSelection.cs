/*
 * Describes what to record. Type and owner screen are required, while the screen, window handle
 * and area default to null, zero and Rect.Empty.
 */
using System.Windows;
using System.Windows.Forms;
using SymeRio.Enums;

namespace SymeRio.Models.Action;

public class RecordingSourceSelection
{
    public required RecordingType Type { get; set; }
    public Screen SelectedScreen { get; set; }
    public IntPtr SelectedWindowHwnd { get; set; } = IntPtr.Zero;
    public Rect SelectedArea { get; set; } = Rect.Empty;
    public required Screen OwnerScreen { get; set; }
}
