/*
 * Lists capture devices in WaveIn device order. Each WaveIn product Guid is paired with the fuller
 * Core Audio endpoint name when one starts with the WaveIn name. The list position equals the
 * WaveIn device number, which GetMicrophoneIndex returns for use as WaveInEvent.DeviceNumber.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using SymeRio.Models;

namespace SymeRio.Helpers.Audio
{
    public class MicrophoneHelper
    {
        public static List<Microphone> EnumerateAvailableMicrophones()
        {
            List<Microphone> devices = GetMicrophonesFromMMDeviceEnumerator();
            List<Microphone> microphones = new List<Microphone>();

            for (int i = 0; i < WaveInEvent.DeviceCount; i++)
            {
                WaveInCapabilities deviceInfo = WaveInEvent.GetCapabilities(i);

                string micName = deviceInfo.ProductName;
                string micGuid = deviceInfo.ProductGuid.ToString();

                // The first endpoint whose name starts with the WaveIn name wins; with no match,
                // the WaveIn name stays.
                var device = devices.Find((device) => device.DisplayName.StartsWith(micName));
                if(device != null)
                {
                    micName = device.DisplayName;
                }

                microphones.Add(new Microphone(micName, micGuid));
            }

            return microphones;
        }

        private static List<Microphone> GetMicrophonesFromMMDeviceEnumerator()
        {
            List<Microphone> dvices = new List<Microphone>();

            using var deviceEnumerator = new MMDeviceEnumerator();
            var deviceList = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
            foreach (var device in deviceList)
            {
                // Only the friendly name is kept, with an empty Guid, and each device is disposed
                // once read.
                dvices.Add(new Microphone(device.FriendlyName, ""));
                device.Dispose();
            }

            return dvices;
        }

        public static int GetMicrophoneIndex(string guid)
        {
            // Re-enumerates on every call. Returns -1 when no device has this Guid, or the first
            // index when several share it.
            return EnumerateAvailableMicrophones().FindIndex(microphone => microphone.Guid == guid);
        }
    }
}
