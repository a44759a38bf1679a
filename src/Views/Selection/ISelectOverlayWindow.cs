using SymeRio.Models.Action;

namespace SymeRio.Views.Selection;

/// <summary>
/// An overlay that lets the user pick a recording source. OnOverlayClosed carries the pick, or
/// null when the user cancelled.
/// </summary>
public interface ISelectOverlayWindow
{
    event EventHandler<RecordingSourceSelection?>? OnOverlayClosed;

    /// <summary>
    /// Called by OverlayWindowManager's keyboard hook; cancels the selection.
    /// </summary>
    void HandleEscapePressed();
}
