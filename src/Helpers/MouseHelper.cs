namespace SymeRio.Helpers;

public static class MouseHelper
{
    /// <summary>
    /// Moves the window with the mouse while the left button is held.
    /// </summary>
    public static void Drag(object sender, MouseButtonEventArgs e, Window window)
    {
        if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            window.DragMove();
    }
}
