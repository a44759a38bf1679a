/*
 * Shows a countdown before recording and reports through the StartCountDown callback whether
 * recording should begin. Every way of closing goes through Window_Closed: the countdown ending,
 * the start-now button or the interrupt button. Only the interrupt button clears the flag, so
 * Succeeded is false only then.
 */
using System;
using System.Windows;
using SymeRio.Models.Action;

namespace SymeRio.Views.Windows
{
	/// <summary>
	/// Interaction logic for CountDownWindow.xaml
	/// </summary>
	public partial class CountDownWindow : Window
	{
		private Action<CloseResult> OnCountDownFinished;
		private bool _shouldStartRecording = true;

		private CountDownWindow() => InitializeComponent();

		public void StartCountDown(int duration, Action<CloseResult> onCountDownFinished)
		{
			_shouldStartRecording = true;
			OnCountDownFinished = onCountDownFinished;
			CountDownDisplay.OnFinished += (sender, e) => Close();

			CountDownDisplay.RemainingTime = duration;
			CountDownDisplay.Start();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Raised on every close; Sender lets the caller identify this window.
			OnCountDownFinished?.Invoke(new CloseResult() { Succeeded = _shouldStartRecording, Sender=this });
		}
		private void StartNowButton_Click(object sender, RoutedEventArgs e) => Close();

		private void InterruptButton_Click(object sender, RoutedEventArgs e)
		{
			_shouldStartRecording = false;
			Close();
		}
	}
}
