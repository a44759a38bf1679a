using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SymeRio.Helpers.Http;
using SymeRio.Models.Upload;

namespace SymeRio.ViewModels;

/// <summary>
/// Backs UploadFormWindow: the user's workspaces, the chosen workspace and the chosen recording
/// type (the Tag of the type box's item).
/// </summary>
internal class UploadFormViewModel : INotifyPropertyChanged
{
    private string? _selectedWorkspaceUid;
    private string? _selectedType;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<Workspace> Workspaces { get; } = [];

    public string? SelectedWorkspaceUid
    {
        get => _selectedWorkspaceUid;
        set { _selectedWorkspaceUid = value; OnPropertyChanged(); }
    }

    public string? SelectedType
    {
        get => _selectedType;
        set { _selectedType = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Loads the workspaces and selects the saved one when it is still among them, else the first.
    /// </summary>
    public async Task InitializeAsync(string savedWorkspaceUid)
    {
        var workspaces = await HttpHelper.GetWorkspaces();

        Workspaces.Clear();
        foreach (var workspace in workspaces)
        {
            Workspaces.Add(workspace);
        }

        SelectedWorkspaceUid = workspaces.Any(w => w.uid == savedWorkspaceUid) ? savedWorkspaceUid : workspaces.FirstOrDefault()?.uid;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
