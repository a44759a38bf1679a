/*
 * Provides a single shared topmost tooltip window that shows a button's command and its hotkey
 * next to it. The text comes from the button's TooltipText.
 */
using SymeRio.Controls;
using SymeRio.Helpers;
using SymeRio.Models;
using System;
using System.Windows;

namespace SymeRio.Views.Windows
{
	/// <summary>
	/// Interaction logic for HotKeyWindow.xaml
	/// </summary>
	public partial class HotKeyWindow : Window
	{
		const int OFFSET_TOP = 5;
		const int OFFSET_BOTTOM = 100;

		/// <summary>
		/// Created when the type is first used and reused for every tooltip.
		/// </summary>
		static HotKeyWindow _instance = new HotKeyWindow();
		
		public static void ShowHotkeyTooltip(ThemedButton themedButton) => _instance.ShowCommand(themedButton);
		public static void HideHotkeyTooltip() => _instance.Hide();

		private HotKeyWindow()
		{
			InitializeComponent();
			Topmost = true;
			Loaded += (sender, e) => WindowHelper.PreventWindowFromBeingRecorded(this);
		}

		private void ShowCommand(ThemedButton themedButton)
		{
			if (IsVisible)
				Hide();

			var tooltip = parseTooltip(themedButton.TooltipText);
			CommandName.Text = tooltip.CommandName;
			FirstModifiler.Text = tooltip.FirstModifier;
			SecondModifiler.Text = tooltip.SecondModifier;
			HotKeyLetter.Text = tooltip.HotKeyLetter;

			Point buttonPositionInScreen = themedButton.PointToScreen(new Point(0, 0));
			// Placed 5 px above the button when there is room; otherwise 100 px lower. For
			// example, with the button at Y=40 and Height=60, topPosition is -20, so Top becomes
			// 80. Horizontally it is centred on the button's left edge.
			var topPosition = buttonPositionInScreen.Y - Height;
			Top = (topPosition > OFFSET_TOP) ? topPosition - OFFSET_TOP : topPosition + OFFSET_BOTTOM;
			Left = buttonPositionInScreen.X - Width / 2;
			Show();
		}

		private HotKeyTooltip parseTooltip(string tooltipText)
		{
			// Expects at least four ';'-separated fields, such as "Stop;Ctrl;Alt;L"; fewer fields
			// throw IndexOutOfRangeException.
			string[] values = tooltipText.Split(';');

			return new()
			{
				CommandName = values[0],
				FirstModifier = values[1],
				SecondModifier = values[2],
				HotKeyLetter = values[3]
			};
		}

	}
}
