/*
 * Covers the monitor under the cursor with an overlay for choosing a display to record. A 200 ms
 * timer polls the cursor and, when the monitor changes, moves and resizes the overlay on the UI
 * thread and updates its labels. Closing raises OnOverlayClosed with a Display selection for that
 * screen, or with null unless the start button was used.
 */
using SymeRio.Helpers;
using SymeRio.Enums;
using SymeRio.Models.Action;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using Timer = System.Timers.Timer;
using SymeRio.Views.Selection;

namespace SymeRio.Views.Windows
{
	/// <summary>
	/// Interaction logic for SelectMonitorOverlayWindow.xaml
	/// </summary>
	public partial class SelectMonitorOverlayWindow : Window, ISelectOverlayWindow
	{
		private Timer cursorPositionTimer { get; set; }
		public event EventHandler<RecordingSourceSelection> OnOverlayClosed;

		/// <summary>
		/// Starts true, so any close other than through the start button reports null.
		/// </summary>
		private bool _cancelled = true;
		private Forms.Screen _selectedScreen;

		public SelectMonitorOverlayWindow()
		{
			InitializeComponent();
			InitTimer();
			Closing += Window_BeforeClose;
		}

		private void Window_BeforeClose(object sender, EventArgs e)
		{
			// Stops polling before the result is reported.
			cursorPositionTimer.Stop();

			RecordingSourceSelection monitorSelection = _cancelled ? null : new()
			{
				Type = RecordingType.Display,
				SelectedScreen = _selectedScreen,
				OwnerScreen = _selectedScreen
			};

			OnOverlayClosed.Invoke(this, monitorSelection);
		}


		public void HandleEscapePressed()
		{
			_cancelled = true;
			Close();
		}

		private void InitTimer()
		{
			// Enabled starts polling at once; Elapsed fires on a thread-pool thread, which is why
			// UpdateSelectedScreen goes through the Dispatcher.
			cursorPositionTimer = new(interval: 200)
			{
				AutoReset = true,
				Enabled = true
			};
			cursorPositionTimer.Elapsed += CursorPositionTimer_Elapsed;

			// Positions the overlay straight away instead of waiting for the first tick.
			UpdateSelectedScreen();
		}

		private void CursorPositionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) => UpdateSelectedScreen();

		private void UpdateSelectedScreen()
		{
			var current = Forms.Screen.FromPoint(Forms.Cursor.Position);

			if (current == null)
				return;

			// Nothing changed
			if (_selectedScreen != null && current.DeviceName == _selectedScreen.DeviceName)
				return;

			_selectedScreen = current;

			// invoke to main thread
			Dispatcher.BeginInvoke(() =>
			{
				Drawing.Rectangle bounds = _selectedScreen.Bounds;
				Left = bounds.X;
				Top = bounds.Y;
				Width = bounds.Width;
				Height = bounds.Height;

				DisplayNameLabel.Text = MonitorHelper.GetMonitorName(_selectedScreen);
				ResolutionTb.Text = $"{_selectedScreen.Bounds.Width} x {_selectedScreen.Bounds.Height}";
			});
		}

		private void StartRecordingButton_Click(object sender, RoutedEventArgs e)
		{
			_cancelled = false;
			Close();
		}
	}
}
