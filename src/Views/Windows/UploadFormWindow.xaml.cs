/*
 * Collects a title, type and workspace for a finished recording. PrepareUploadRecording loads the
 * view model for a given recording, and closing the window decides what happens next. If the
 * upload button closed it, the recording is uploaded through a progress window; otherwise the
 * recording directory is deleted and the user returns to the recorder.
 */
using System.Windows;
using System.Windows.Controls;
using SymeRio.Managers;
using SymeRio.UnifiedRecorder;
using SymeRio.ViewModels;
using SymeRio.Helpers;

namespace SymeRio.Views.Windows;

public partial class UploadFormWindow : Window
{
    private UploadFormViewModel _vm { get; set; }
    private bool _uploadButtonClicked = false;
    private VideoRecording? _videoRecording;

    private UploadFormWindow()
    {
        InitializeComponent();
        _vm = (DataContext as UploadFormViewModel)!;

        Closed += UploadFormWindow_Closed;
    }

    private void UploadFormWindow_Closed(object? sender, EventArgs e)
    {
        // Any close other than the upload button, including cancel, discards the recording.
        if (_uploadButtonClicked && _videoRecording != null)
        {
            var uploadProgressWindow = WindowManager.ShowWindow<UploadProgressWindow>(this, activateOwnerWhenClosed: false)!;
            // The title text is read after the window has closed, from the control that still holds
            // it.
            uploadProgressWindow.UploadRecording(_videoRecording, _vm.SelectedWorkspaceUid, _vm.SelectedType, TitleTb.Text);
        }
        else
        {
            _videoRecording?.DeleteRecordingDirectory();
            WindowManager.ShowWindow<RecorderWindow>(activateOwnerWhenClosed: false);
        }

        // The chosen workspace is remembered in both cases, so the next form starts with it.
        SettingsManager.Settings.SelectedWorkspace = _vm.SelectedWorkspaceUid;
    }

    public async void PrepareUploadRecording(VideoRecording videoRecording)
    {
        _uploadButtonClicked = false;
        _videoRecording = videoRecording;

        var selectedWorkspace = SettingsManager.Settings.SelectedWorkspace ?? "";
        // Because the method is async void, the caller gets control back before the view model
        // finishes loading, and Validate runs only after that.
        await _vm.InitializeAsync(selectedWorkspace);

        Validate();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void UploadButton_Click(object sender, RoutedEventArgs e)
    {
        _uploadButtonClicked = true;
        Close();
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        Validate();
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Validate();
    }

    private void Validate()
    {
        // Change events can fire while InitializeComponent is still building the window, before
        // UploadButton is set.
        if (UploadButton != null)
        {
            // Enabled only when a type is chosen and the title has non-whitespace text.
            UploadButton.IsEnabled = !string.IsNullOrEmpty(_vm?.SelectedType) && TitleTb.Text.Trim().Length > 0;
        }
    }
}
