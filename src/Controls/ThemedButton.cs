namespace SymeRio.Controls;

/// <summary>
/// A button in the app's light or dark colours (see ColorThemeHelper). TooltipText holds the
/// hot key tooltip as "name;modifier;modifier;key".
/// </summary>
public class ThemedButton : Button
{
    public static readonly DependencyProperty TooltipTextProperty =
        DependencyProperty.Register(nameof(TooltipText), typeof(string), typeof(ThemedButton));

    public string TooltipText
    {
        get => (string)GetValue(TooltipTextProperty);
        set => SetValue(TooltipTextProperty, value);
    }

    public ThemedButton()
    {
        SetResourceReference(BackgroundProperty, "ThemedButtonBackground");
        SetResourceReference(ForegroundProperty, "ThemedButtonForeground");
    }
}
