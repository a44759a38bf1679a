/*
 * Drives an active screen recording from a small control window. StartRecording stores the
 * recording, applies its settings, builds and starts a UnifiedRecorder, and registers global
 * Ctrl+Alt hotkeys on the window handle captured in Loaded. The buttons and the hotkeys, which
 * arrive through HwndHook, then pause, resume, restart or stop the recording, while a one-second
 * timer counts the displayed time. A stop saves the recording and opens the upload form. Any other
 * close cancels the recording, which deletes its files, and reopens RecorderWindow.
 */
using ScreenRecorderLib;
using SymeRio.UnifiedRecorder;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using SymeRio.Controls;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Managers;
using SymeRio.Helpers.WinApi;
using SymeRio.Views.Windows.Recording;

namespace SymeRio.Views.Windows
{
	/// <summary>
	/// Interaction logic for CaptureControlWindow.xaml
	/// </summary>
	public partial class CaptureControlWindow : Window
	{
		/// <summary>
		/// Raised from Window_Closed on every close, whether the recording was saved or cancelled.
		/// </summary>
		public EventHandler OnRecordingStopped;

		private Forms.Timer _durationDisplayTimer { get; set; }
		/// <summary>
		/// Advanced one second per timer tick and reset to zero by StartRecording, so it counts
		/// ticks rather than wall-clock time.
		/// </summary>
		private TimeSpan _elapsedTime { get; set; }
		private VideoRecording _videoRecording { get; set; }
		/// <summary>
		/// Set only by StopButton_Click; while false, Window_Closed treats the close as a cancel.
		/// </summary>
		private bool _recordingFinishedSuccessfully = false;
		/// <summary>
		/// Non-null only between StartRecording and StopRecording; the pause, resume and hover
		/// handlers test it before use.
		/// </summary>
		private UnifiedRecorder.UnifiedRecorder _unifiedRecorder = null;
		private nint _windowHandle;
		private HwndSource _hwndSource;

		public static CaptureControlWindow ShowWindow(Window opener = null) => WindowManager.ShowWindow<CaptureControlWindow>(opener);

		private enum FinishAction { SUCCESS, CANCEL }

		private CaptureControlWindow()
		{
			InitializeComponent();

			// The Windows Forms timer raises Tick on the UI thread, so DurationDisplayTimerTick
			// can write the TextBlock directly.
			_durationDisplayTimer = new()
			{
				Interval = 1000
			};
			_durationDisplayTimer.Tick += DurationDisplayTimerTick;

			StopButton.MouseEnter += (sender, e) => HotKeyWindow.ShowHotkeyTooltip((ThemedButton)sender);
			PauseButton.MouseEnter += (sender, e) => HotKeyWindow.ShowHotkeyTooltip((ThemedButton)sender);
			ResumeButton.MouseEnter += (sender, e) => HotKeyWindow.ShowHotkeyTooltip((ThemedButton)sender);

			StopButton.MouseLeave += (sender, e) => HotKeyWindow.HideHotkeyTooltip();
			PauseButton.MouseLeave += (sender, e) => HotKeyWindow.HideHotkeyTooltip();
			ResumeButton.MouseLeave += (sender, e) => HotKeyWindow.HideHotkeyTooltip();

			Loaded += (sender, e) =>
			{
				// The window handle exists only once the window is loaded; the hook lets WM_HOTKEY
				// messages for the registered hotkeys reach HwndHook.
				WindowHelper.PreventWindowFromBeingRecorded(this);
				_windowHandle = WindowHelper.GetWindowHandle(this);
				_hwndSource = HwndSource.FromHwnd(_windowHandle);
				_hwndSource.AddHook(HwndHook);
			};
			Closed += Window_Closed;
			MouseEnter += (object sender, MouseEventArgs e) => _unifiedRecorder?.SetMouseHoveringRecorderWindow(true);
			MouseLeave += (object sender, MouseEventArgs e) => _unifiedRecorder?.SetMouseHoveringRecorderWindow(false);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			_hwndSource.RemoveHook(HwndHook);

			if (_videoRecording?.DeveloperEnableScreenshotPreview ?? false)
			{
				ScreenshotDebugWindow.ClearImage();
			}
			HotKeyWindow.HideHotkeyTooltip();

			// Cancel path: stops the recorder with file deletion and returns to the recorder
			// window.
			if (!_recordingFinishedSuccessfully)
			{
				StopRecording(FinishAction.CANCEL);
				WindowManager.ShowWindow<RecorderWindow>(this);
			}

			OnRecordingStopped?.Invoke(this, new EventArgs());
		}

		private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == HotKeyHelper.WM_HOTKEY && HotKeyHelper.IsValidHotKey(wParam))
			{
				// The high word of lParam holds the virtual key and the low word the modifiers;
				// e.g. 0x004C0003 gives 0x4C, which is Key.L, with Alt|Control (1|2).
				var key = KeyInterop.KeyFromVirtualKey((int)lParam >> 16 & 0xFFFF);
				switch (key)
				{
					case Key.L:
						StopButton_Click(this, new RoutedEventArgs());
						break;
					// One hotkey toggles pause and resume from the current state; any other state
					// is ignored.
					case Key.P:
						if (_videoRecording?.RecordingState is RecordingState.Recording)
							PauseButton_Click(this, new RoutedEventArgs());
						else if (_videoRecording?.RecordingState is RecordingState.Paused)
							ResumeButton_Click(this, new RoutedEventArgs());
						break;
				}
				// Marked handled for every valid hotkey, including keys the switch does not act
				// on.
				handled = true;
			}
			return IntPtr.Zero;
		}

		public void StartRecording(VideoRecording videoRecording)
		{
			_videoRecording = videoRecording;
			_recordingFinishedSuccessfully = false;

			// init screenshot debug window
			if (videoRecording.DeveloperEnableScreenshotPreview)
			{
				ScreenshotDebugWindow.ShowScreenshotDebugWindow();
				ScreenshotDebugWindow.ClearImage();
			}

			// Brings the target window to the front and waits 100 ms before capture starts.
			if (videoRecording.RecordingSource.Type == RecordingType.Window)
			{
				Win32Helper.SetForegroundWindow(videoRecording.RecordingSource.SelectedWindowHwnd);
				Thread.Sleep(100);  // wait for window to be focused
			}

			// Start timer
			_elapsedTime = default;
			_durationDisplayTimer.Start();

			// Restored in StopRecording's finally block, so the settings are undone even if
			// stopping throws.
			SettingsManager.ApplySettings(_videoRecording.AppSettings);
			PauseButton.Visibility = Visibility.Visible;
			ResumeButton.Visibility = Visibility.Collapsed;

			var screenRecorderLibOptions = ScreenRecorderLibHelper.BuildScreenRecorderLibOptions(_videoRecording);

			_unifiedRecorder = new UnifiedRecorder.UnifiedRecorder(_videoRecording, screenRecorderLibOptions);

			_unifiedRecorder.Start();

			// Registered after the recorder starts and removed again in StopRecording.
			ActivateHotKeys();
		}

		private void DurationDisplayTimerTick(object sender, EventArgs e)
		{
			// The mm format shows only the minute part, so 65 s shows "01:05" and 3700 s (1 h 1
			// min 40 s) shows "01:40".
			_elapsedTime = _elapsedTime.Add(new TimeSpan(0, 0, 1));
			DurationDisplayTextBlock.Text = _elapsedTime.ToString(@"mm\:ss");
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e) => Close();

		/// <summary>
		/// Saves and opens the upload form, then sets the success flag before Close so
		/// Window_Closed skips the cancel path.
		/// </summary>
		private void StopButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_videoRecording != null)
				{
					Cursor = Cursors.Wait;
					StopRecording(FinishAction.SUCCESS);
					WindowManager
						.ShowWindow<UploadFormWindow>()
						.PrepareUploadRecording(_videoRecording);
				}
				_recordingFinishedSuccessfully = true;
			}
			finally
			{
				Cursor = Cursors.Arrow;
			}
			Close();
		}

		private void StopRecording(FinishAction finishAction)
		{
			try
			{
				// Set before Stop so the recorder sees it when it stops.
				if (finishAction is FinishAction.CANCEL && _videoRecording != null)
				{
					// delete recording files when recording is cancelled
					_videoRecording.DeleteFilesWhenStopped = true;
				}

				if (_unifiedRecorder != null)
				{
					_unifiedRecorder.Stop();
					// Cleared so that repeated calls, such as the one from Window_Closed, skip
					// stopping and saving.
					_unifiedRecorder = null;

					if (finishAction == FinishAction.SUCCESS)
						_videoRecording?.Save();

					BlackOverlayWindow.HideOverlay();
				}
				_durationDisplayTimer?.Stop();
			}
			finally
			{
				if (_videoRecording != null)
					SettingsManager.RestoreSettings(_videoRecording.AppSettings);
			}

			// Runs only when the try block completes without throwing.
			DeactivateHotKeys();
			HotKeyWindow.HideHotkeyTooltip();
		}

		private void ActivateHotKeys()
		{
			// Ctrl+Alt+L stops and Ctrl+Alt+P toggles pause, matching the keys HwndHook checks.
			HotKeyHelper.RegisterHotKey(_windowHandle, HotKey.STOP, ModifierKeys.Control | ModifierKeys.Alt, Key.L);
			HotKeyHelper.RegisterHotKey(_windowHandle, HotKey.PAUSE_RESUME, ModifierKeys.Control | ModifierKeys.Alt, Key.P);
		}

		private void DeactivateHotKeys()
		{
			HotKeyHelper.UnregisterHotKey(_windowHandle, HotKey.STOP);
			HotKeyHelper.UnregisterHotKey(_windowHandle, HotKey.PAUSE_RESUME);
		}

		private void PauseButton_Click(object sender, RoutedEventArgs e)
		{
			// Acts only while recording; stopping the timer keeps paused time out of the displayed
			// duration.
			if (_unifiedRecorder != null && _videoRecording.RecordingState is RecordingState.Recording)
			{
				_unifiedRecorder.Pause();

				_durationDisplayTimer.Stop();
				PauseButton.Visibility = Visibility.Collapsed;
				ResumeButton.Visibility = Visibility.Visible;
			}
		}

		private void ResumeButton_Click(object sender, RoutedEventArgs e)
		{
			if (_unifiedRecorder != null && _videoRecording.RecordingState is RecordingState.Paused)
			{
				_unifiedRecorder.Resume();

				_durationDisplayTimer.Start();
				PauseButton.Visibility = Visibility.Visible;
				ResumeButton.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Cancels the current recording, which deletes its files, then starts a fresh
		/// VideoRecording built from the current one, with the timer reset.
		/// </summary>
		private void RestartButton_Click(object sender, RoutedEventArgs e)
		{
			// create a new recording with the same settings as the current recording
			StopRecording(FinishAction.CANCEL);

			var newVideoRecording = new VideoRecording(_videoRecording);
			StartRecording(newVideoRecording);
		}

		/// <summary>
		/// Only hides the window; the recording keeps running and no cancel happens.
		/// </summary>
		private void HideButton_Click(object sender, RoutedEventArgs e) => Hide();

		private void Window_MouseEnter(object sender, MouseEventArgs e)
		{
			_unifiedRecorder?.SetMouseHoveringRecorderWindow(true);
		}

		private void Window_MouseLeave(object sender, MouseEventArgs e)
		{
			_unifiedRecorder?.SetMouseHoveringRecorderWindow(false);
		}
	}
}
