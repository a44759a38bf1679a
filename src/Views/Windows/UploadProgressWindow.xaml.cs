/*
 * Shows the progress of uploading a finished recording and lets the user open it or start a new
 * one. UploadRecording drives the whole flow: it sums the file sizes, starts a 250 ms UI timer,
 * asks the server to create the recording, uploads the files in parallel, and then switches the UI
 * to success or failure. Upload callbacks write per-file byte counts into a concurrent dictionary,
 * and the timer sums them on the UI thread to update the progress bar and status text. While an
 * upload runs, closing only hides the window, and the local recording directory is deleted once
 * the upload ends either way.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SymeRio.Models.Upload;
using SymeRio.UnifiedRecorder;
using SymeRio.Managers;
using SymeRio.Helpers.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using System.IO;

namespace SymeRio.Views.Windows
{
    /// <summary>
    /// Interaction logic for UploadProgressWindow.xaml
    /// </summary>
    public partial class UploadProgressWindow
    {
        /// <summary>
        /// The recording being uploaded. Its MediaItems supply the sizes and request entries, and
        /// its BaseDir is where server-supplied file names are resolved.
        /// </summary>
        private VideoRecording? _videoRecording = null;
        private string _type { get; set; }
        private string _title { get; set; }

        private Hyperlink? _supportEmailHyperlink;

        private string _workspaceUid { get; set; } = "";
        private CreateScreenRecordingRequest request { get; set; }
        private DispatcherTimer? _timer;
        private long _totalBytes = 0; // total bytes of all files to be uploaded
        /// <summary>
        /// Maps the path reported by each upload callback to that file's latest uploaded byte
        /// count. Parallel upload tasks write to it while the timer reads it on the UI thread,
        /// which is why it is a concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> _fileProgress = new();
        private bool _isUploading = false; // Tracks if an upload is in progress and prevents the window from closing
        /// <summary>
        /// Filled as soon as the create response arrives, so the editor can be opened while files
        /// are still uploading.
        /// </summary>
        private string _openEditorUrl = "";

        public delegate void ProgressCallback(int percent, string? info = null);

        private enum UiState { Preparing, Uploading, Failed, Succeeded }

        private UploadProgressWindow()
        {
            InitializeComponent();

            // Closing during an upload cancels the close and only hides the window, so the upload
            // keeps running. Otherwise the recorder window is shown again.
            Closing += (sender, e) =>
            {
                if (_isUploading)
                {
                    e.Cancel = true;
                    Hide();
                }
                else
                {
                    WindowManager.ShowWindow<RecorderWindow>();
                }
            };

            // Built once and reused each time the Failed state is shown. Its navigation is routed
            // through OpenExternalLink and marked Handled.
            _supportEmailHyperlink = new Hyperlink(new Run("support@recorder-app.example"))
            {
                NavigateUri = new Uri("mailto:support@recorder-app.example"),
            };

            _supportEmailHyperlink.RequestNavigate += (sender, e) =>
            {
                OpenExternalLink("mailto:support@recorder-app.example");
                e.Handled = true;
            };
        }

        /// <summary>
        /// Puts the window straight into the Failed state with a multi-line sample error, so the
        /// layout can be checked without uploading.
        /// </summary>
        public void ActivateUiTestMode()
        {
            SetUiState(UiState.Failed, errorMessage:
                "Error happened this is a very long sentence with some error\r\n" +
                "Error stacktrace\r\n" +
                "Error stacktrace\r\n" +
                "Error stacktrace\r\n" +
                "Error stacktrace");
        }

        /// <summary>
        /// Derives every control's visibility and enabled state from the single state, so nothing
        /// from an earlier state lingers. The foreground is cleared first so the red set by Failed
        /// does not carry over.
        /// </summary>
        private void SetUiState(UiState uiState, string? errorMessage = null)
        {
            var isPreparing = uiState == UiState.Preparing;
            var isUploading = uiState == UiState.Uploading;
            var isSucceeded = uiState == UiState.Succeeded;
            var isFailed = uiState == UiState.Failed;
            var isComplete = isSucceeded || isFailed;

            StatusLabel.ClearValue(TextBlock.ForegroundProperty);

            NewRecordingButton.Visibility = isComplete ? Visibility.Visible : Visibility.Collapsed;
            OpenRecordingButton.IsEnabled = isUploading || isSucceeded;
            OpenRecordingButton.HorizontalAlignment = isComplete ? HorizontalAlignment.Left : HorizontalAlignment.Right;

            ReadyIcon.Visibility = isSucceeded ? Visibility.Visible : Visibility.Collapsed;
            UploadProgress.Visibility = isPreparing || isUploading ? Visibility.Visible : Visibility.Collapsed;
            ErrorPanel.Visibility = isFailed ? Visibility.Visible : Visibility.Collapsed;

            // Failed adds a run and a hyperlink as inlines, while the other states set Text, so
            // the old inlines are removed first.
            DetailsLabel.Inlines.Clear();

            switch (uiState)
            {
                case UiState.Preparing:
                    StatusLabel.Text = "Preparing upload to SymeRio…";
                    DetailsLabel.Text = "Don’t quit application before upload has finished.";
                    break;
                // The status text is left to Timer_Tick, which writes the percentage.
                case UiState.Uploading:
                    DetailsLabel.Text = "Don’t quit application before upload has finished.";
                    break;
                case UiState.Succeeded:
                    StatusLabel.Text = "Upload finished successfully.";
                    DetailsLabel.Text = "";
                    break;
                case UiState.Failed:
                    StatusLabel.Foreground = Brushes.Red;
                    StatusLabel.Text = "Something went wrong.";
                    DetailsLabel.Inlines.Add(new Run("Need help? Send error to "));
                    DetailsLabel.Inlines.Add(_supportEmailHyperlink);
                    ErrorLabel.Text = errorMessage;
                    break;
            }
        }

        /// <summary>
        /// This is async void, so every failure is caught here and shown in the Failed state rather
        /// than escaping. It must run on the UI thread because it touches controls and starts a
        /// DispatcherTimer.
        /// </summary>
        public async void UploadRecording(VideoRecording videoRecording, string workspaceUid, string type, string title)
        {
            _isUploading = true;
            _videoRecording = videoRecording;
            _openEditorUrl = "";
            _workspaceUid = workspaceUid;
            _type = type;
            _title = title;

            try
            {
                SetUiState(UiState.Preparing);

                // All percentages shown by the timer are relative to this sum of the item sizes.
                _totalBytes = 0;
                _videoRecording.MediaItems.ForEach(item =>
                {
                    _totalBytes += item.filesize;
                });

                _fileProgress.Clear();

                // Started before the server call. Ticks do nothing until uploaded bytes appear.
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
                _timer.Tick += Timer_Tick;
                _timer.Start();

                UploadProgress.Progress = 0;
                UploadProgress.UploadedBytes = 0;

                var createResponse = await SendCreateScreenRecordingRequest();
                // Uses the server's editor link when present. Otherwise it builds one from the
                // frontend URL, the workspace uid and the new recording uid.
                _openEditorUrl = string.IsNullOrEmpty(createResponse.OpenEditorUrl)
                    ? $"{Constants.URL.FRONTEND_URL}/go/open-recording/{_workspaceUid}/{createResponse.Uid}"
                    : createResponse.OpenEditorUrl;
                await UploadAllFiles(createResponse);

                SetUiState(UiState.Succeeded);
            }
            catch (Exception ex)
            {
                SetUiState(UiState.Failed, errorMessage: ex.Message);
            }
            finally
            {
                // Runs after both success and failure: closing is allowed again, the timer stops,
                // a new recording can be started, and the local recording directory is deleted.
                _isUploading = false;

                _timer?.Stop();
                _timer = null;

                NewRecordingButton.Visibility = Visibility.Visible;

                _videoRecording?.DeleteRecordingDirectory();
            }
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            // Guards the division below when the recording has no bytes.
            if (_totalBytes <= 0)
            {
                // Nothing to do
                return;
            }

            long uploadedBytes = 0;
            foreach (var fileBytes in _fileProgress.Values)
            {
                uploadedBytes += fileBytes;
            }

            if (uploadedBytes > 0)
            {
                // Example: 12,345,678 of 50,000,000 bytes gives 24.691356, which rounds to 24.7
                // and is shown as "24.7" in every culture.
                var percentComplete = Math.Round(((double)uploadedBytes / _totalBytes) * 100, 1);
                var formattedPercent = percentComplete.ToString("0.0", CultureInfo.InvariantCulture);
                UploadProgress.Progress = percentComplete;
                UploadProgress.UploadedBytes = uploadedBytes;
                StatusLabel.Text = $"Uploading video to SymeRio {formattedPercent}%…";

                // Bytes can only arrive after the create call has returned, so _openEditorUrl is
                // already set at this point.
                if (!OpenRecordingButton.IsEnabled)
                {
                    // Now we know uid and can open editor page before upload is complete
                    OpenRecordingButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Builds the request from the type, the title and every media item, posts it for the
        /// workspace, and rejects a response that lacks a uid or any files.
        /// </summary>
        private async Task<CreateScreenRecordingResponse> SendCreateScreenRecordingRequest()
        {
            // Ensure _videoRecording is not null before proceeding.
            if (_videoRecording == null)
            {
                throw new Exception("Video recording is unavailable.");
            }

            // Initialize the request object.
            request = new CreateScreenRecordingRequest()
            {
                Type = _type,
                Title = _title,
            };

            // Iterate through MediaItems and add them to the request's Files list.
            foreach (var mediaItem in _videoRecording.MediaItems)
            {
                request.Files.Add(mediaItem);
            }

            // Convert the request to JSON.
            var json = request.GetJson();

            CreateScreenRecordingResponse createScreenRecordingResponse = await HttpHelper.CreateScreenRecording(_workspaceUid, json);

            // Ensure the response is valid
            if (createScreenRecordingResponse.Uid == null || createScreenRecordingResponse.Files == null || createScreenRecordingResponse.Files.Count == 0)
            {
                throw new Exception("Invalid response from server when starting file upload.");
            }

            return createScreenRecordingResponse;
        }

        private async Task UploadAllFiles(CreateScreenRecordingResponse createScreenRecordingResponse)
        {
            // Parallel upload
            await Parallel.ForEachAsync(createScreenRecordingResponse.Uploads, new ParallelOptions { MaxDegreeOfParallelism = 4 }, async (RecordingUploadItem fileUploadItem, CancellationToken cancellationToken) =>
            {
                // Up to four files upload at once. Each progress callback replaces that file's
                // entry, and an exception from any upload propagates out to UploadRecording's
                // catch.
                await HttpHelper.UploadFile(fileUploadItem.UploadUrl, ResolveFileInDirectory(_videoRecording.BaseDir, fileUploadItem.Filename), (filePath, uploadedBytes) =>
                {
                    _fileProgress[filePath] = uploadedBytes;
                });
            });
        }

        /// <summary>
        /// Keeps file names from the server inside the recording directory. For example, base
        /// "C:\rec" with "..\x.mp4" resolves to "C:\x.mp4", whose relative path is "..\x.mp4", so
        /// it throws. A name on another drive gives a rooted relative path, which also throws.
        /// </summary>
        private static string ResolveFileInDirectory(string baseDir, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName ?? ""));
            var relativePath = Path.GetRelativePath(basePath, fullPath);

            // "." catches an empty or null name, which resolves to the directory itself.
            if (relativePath == "." || relativePath == ".." || Path.IsPathRooted(relativePath) ||
                relativePath.StartsWith(".." + Path.DirectorySeparatorChar) ||
                relativePath.StartsWith(".." + Path.AltDirectorySeparatorChar))
            {
                throw new Exception("Invalid file name in server response: " + fileName);
            }

            return fullPath;
        }

        private void OpenRecordingButton_Click(object sender, RoutedEventArgs e)
        {
            OpenExternalLink(_openEditorUrl);
        }

        private void NewRecordingBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyErrorButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies the full error message shown in the Failed state, including its extra lines.
            Clipboard.SetText(ErrorLabel.Text);
        }

        private void OpenExternalLink(string uri)
        {
            // A null link is ignored. Launch failures are reported in a message box instead of
            // being thrown.
            if (uri == null) return;

            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                MessageBox.Show("Sorry, unable to open " + uri + " your default browser: " + e.Message);
            }
        }
    }
}
