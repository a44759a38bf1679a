using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SymeRio.ViewModels;

/// <summary>
/// State of the three source toggle buttons of the recorder window. At most one is on: turning
/// one on turns the other two off.
/// </summary>
public class RecorderWindowViewModel : INotifyPropertyChanged
{
    private bool _displayActive;
    private bool _windowActive;
    private bool _areaActive;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool DisplayActive
    {
        get => _displayActive;
        set => SetActive(ref _displayActive, value);
    }

    public bool WindowActive
    {
        get => _windowActive;
        set => SetActive(ref _windowActive, value);
    }

    public bool AreaActive
    {
        get => _areaActive;
        set => SetActive(ref _areaActive, value);
    }

    public void DeactivateAll()
    {
        DisplayActive = false;
        WindowActive = false;
        AreaActive = false;
    }

    private void SetActive(ref bool field, bool value, [CallerMemberName] string? propertyName = null)
    {
        if (value)
        {
            if (propertyName != nameof(DisplayActive)) DisplayActive = false;
            if (propertyName != nameof(WindowActive)) WindowActive = false;
            if (propertyName != nameof(AreaActive)) AreaActive = false;
        }

        if (field == value)
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
