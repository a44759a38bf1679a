using System.Text.RegularExpressions;

namespace SymeRio.Controls;

/// <summary>
/// A text box that takes digits only; Value is null while it is empty.
/// </summary>
public class IntegerBox : TextBox
{
    public int? Value
    {
        get => int.TryParse(Text, out var value) ? value : null;
        set => Text = value?.ToString() ?? "";
    }

    public IntegerBox()
    {
        PreviewTextInput += (sender, e) => e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        DataObject.AddPastingHandler(this, (sender, e) =>
        {
            if (e.DataObject.GetData(typeof(string)) is not string text || !Regex.IsMatch(text, "^[0-9]+$"))
                e.CancelCommand();
        });
    }
}
