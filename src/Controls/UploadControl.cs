using System.Globalization;

namespace SymeRio.Controls;

/// <summary>
/// A progress bar with the uploaded size below it; set both from the UI thread.
/// </summary>
public class UploadControl : UserControl
{
    private readonly ProgressBar _progressBar = new() { Height = 8, Maximum = 100 };
    private readonly TextBlock _uploadedBytesText = new() { Margin = new Thickness(0, 4, 0, 0) };
    private long _uploadedBytes;

    /// <summary>
    /// Percent, 0 to 100.
    /// </summary>
    public double Progress
    {
        get => _progressBar.Value;
        set => _progressBar.Value = value;
    }

    /// <summary>
    /// Shown in MB, such as "12.5 MB uploaded".
    /// </summary>
    public long UploadedBytes
    {
        get => _uploadedBytes;
        set
        {
            _uploadedBytes = value;
            _uploadedBytesText.Text = (value / 1024.0 / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " MB uploaded";
        }
    }

    public UploadControl()
    {
        Content = new StackPanel { Children = { _progressBar, _uploadedBytesText } };
    }
}
