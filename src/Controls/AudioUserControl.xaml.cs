/*
 * Shows a microphone picker. The microphones found at construction fill a context menu. Choosing
 * one, by menu click or through SelectedMicrophoneGuid, runs UpdateAudioControl, which resyncs the
 * toggle button's label, the menu check marks and the level meter. The meter reports peak levels
 * from its recording thread, and OnVolumeLevelChanged moves them to the UI thread to stretch the
 * level bar. Only a menu click raises OnMicrophoneChanged; setting the property does not.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SymeRio.Helpers.Audio;
using SymeRio.Models;

namespace SymeRio.Controls
{
    public partial class AudioUserControl : UserControl
    {
        /// <summary>
        /// Filled once in the constructor and never refreshed, so devices added later do not appear
        /// in the menu.
        /// </summary>
        private List<Microphone> _availableMicrophones;
        public EventHandler? OnMicrophoneChanged;
        private string? _selectedMicrophoneGuid;
        public string? SelectedMicrophoneGuid
        {
            get => _selectedMicrophoneGuid;
            set
            {
                _selectedMicrophoneGuid = value;
                UpdateAudioControl();
            }
        }

        public MicrophoneVolumeMeter _volumeMeter { get; private set; }

        public AudioUserControl()
        {
            InitializeComponent();

            // Must be filled before UpdateContextMenu and UpdateAudioControl run, because both
            // read it.
            _availableMicrophones = MicrophoneHelper.EnumerateAvailableMicrophones();
            _volumeMeter = new MicrophoneVolumeMeter();
            _volumeMeter.VUMeterLevelChanged += OnVolumeLevelChanged;

            UpdateContextMenu();
            UpdateAudioControl();
        }

        private void OnVolumeLevelChanged(object? sender, float level)
        {
            // The level arrives on the recording thread, so the width change is queued on the UI
            // thread. The level runs from 0 to 1, so 0.5 on a 200-pixel background gives a
            // 100-pixel bar.
            Dispatcher.BeginInvoke(() =>
            {
                AudioLine.Width = level * AudioLineBackground.ActualWidth;
            });
        }

        private void UpdateContextMenu()
        {
            var separatorIndex = AudioContextMenu.Items.IndexOf(StartSeparator);
            var endIndex = AudioContextMenu.Items.IndexOf(EndSeparator);
            // Removes the previous device items between the two separators, walking backwards so
            // each removal does not shift the indexes still to visit.
            for (var i = endIndex - 1; i > separatorIndex; i--)
            {
                AudioContextMenu.Items.RemoveAt(i);
            }

            var insertIndex = separatorIndex + 1;
            foreach (var device in _availableMicrophones)
            {
                var deviceName = device.DisplayName;
                // A 25-character name becomes its first 20 characters plus "...". The Tag keeps
                // the full Guid for matching.
                if (deviceName.Length > 20)
                {
                    deviceName = deviceName.Substring(0, 20) + "...";
                }

                MenuItem menuItem = new()
                {
                    Header = deviceName,
                    Tag = device.Guid,
                    IsCheckable = true
                };
                menuItem.Click += InputDeviceMenuItem_Click;
                menuItem.Width = 400;

                AudioContextMenu.Items.Insert(insertIndex++, menuItem);
            }
        }

        private void InputDeviceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                // UpdateAudioControl resets every check mark from this Guid, so clicking the
                // already-checked item leaves it checked rather than deselecting it.
                _selectedMicrophoneGuid = menuItem.Tag.ToString();
                UpdateAudioControl();
                OnMicrophoneChanged?.Invoke(this, new EventArgs());
            }
        }


        private void UpdateAudioControl()
        {
            Microphone? currentMic = null;
            if (!string.IsNullOrEmpty(_selectedMicrophoneGuid))
            {
                currentMic = _availableMicrophones.FirstOrDefault(x => x.Guid == _selectedMicrophoneGuid);
                // A Guid with no matching device is cleared, so the control falls back to the
                // unselected state and later calls see null.
                if (currentMic == null)
                {
                    _selectedMicrophoneGuid = null;
                }
            }
            var isChecked = currentMic != null;


            AudioToggleButton.IsChecked = isChecked;
            VolumeMeterGrid.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;

            if (currentMic != null)
            {
                AudioToggleButton.Content = currentMic!.DisplayName;
                _volumeMeter.StartMeasuring(_selectedMicrophoneGuid);
            }
            else
            {
                AudioToggleButton.Content = "";
                _volumeMeter.StopMeasuring();
            }

            // With nothing selected this is "", which no device Guid string equals, so every item
            // ends unchecked.
            string selectedDeviceId = isChecked ? _selectedMicrophoneGuid : "";

            foreach (var item in AudioContextMenu.Items)
            {
                if (item is MenuItem menuItem)
                {
                    if (menuItem.Tag != null)
                    {
                        menuItem.IsChecked = (menuItem.Tag.ToString() == selectedDeviceId);
                    }
                }
            }
        }

        private void AudioToggleButton_Click(object sender, MouseButtonEventArgs e)
        {
            AudioContextMenu.IsOpen = true;
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so it routes no further, opens the help page through the
            // shell's default handler, then drops keyboard focus.
            e.Handled = true;
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://help.example/en/articles/10098157-enable-microphone-to-generate-better-scripts",
                UseShellExecute = true
            });

            Keyboard.ClearFocus();
        }
    }
}
