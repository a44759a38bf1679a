/*
 * Records from one microphone and reports the peak level of each captured buffer through
 * VUMeterLevelChanged. StartMeasuring resolves the Guid to a WaveIn device number and starts
 * capture, replacing any earlier capture. StopMeasuring and Dispose end it.
 */
using Microsoft.Extensions.Logging;
using NAudio.MediaFoundation;
using NAudio.Wave;
using System;
using SymeRio.Managers;

namespace SymeRio.Helpers.Audio
{
    public class MicrophoneVolumeMeter : IDisposable
    {
        private static readonly ILogger _logger = LoggingManager.GetLogger<MicrophoneVolumeMeter>();

        /// <summary>
        /// 16-bit stereo at 44.1 kHz, so each buffer holds interleaved two-byte little-endian
        /// samples.
        /// </summary>
        private static WaveFormat REQUESTED_WAVE_FORMAT = new WaveFormat(44100, 2);
        public event EventHandler<float> VUMeterLevelChanged;
        private WaveInEvent? waveIn;

        public void StartMeasuring(string deviceGuid)
        {
            StopMeasuring();

            try
            {

                int deviceIndex = MicrophoneHelper.GetMicrophoneIndex(deviceGuid);
                // An unknown Guid leaves nothing recording and raises no error.
                if (deviceIndex == -1)
                {
                    return;
                }

                waveIn = new WaveInEvent
                {
                    DeviceNumber = deviceIndex,
                    WaveFormat = REQUESTED_WAVE_FORMAT
                };

                waveIn.DataAvailable += OnMicDataAvailable;
                waveIn.StartRecording();
            }
            catch (Exception e)
            {
                // Start failures are only logged; the caller gets no exception and no level
                // events.
                _logger.LogError(e, "Microphone level measuring failed to start");
            }
        }

        private void OnMicDataAvailable(object sender, WaveInEventArgs args)
        {
            var level = GetMicVUMeterLevel(args.Buffer, args.BytesRecorded);

            VUMeterLevelChanged?.Invoke(this, level);
        }

        private float GetMicVUMeterLevel(byte[] buffer, int bytesRecorded)
        {
            float max = 0;

            for (int i = 0; i < bytesRecorded; i += 2)
            {
                // Channels are not separated, so the peak covers both. Bytes 0x00 and 0x40 give
                // 16384, an amplitude of 0.5. A sample of -32768 gives exactly 1.0, and an empty
                // buffer gives 0.
                short sample = (short)((buffer[i + 1] << 8) | buffer[i]);
                float amplitude = sample / 32768f;

                if (amplitude < 0)
                {
                    amplitude = -amplitude;
                }

                if (amplitude > max)
                {
                    max = amplitude;
                }
            }

            return max;
        }

        public void StopMeasuring()
        {
            waveIn?.StopRecording();
            waveIn?.Dispose();
            waveIn = null;
        }

        public void Dispose()
        {
            StopMeasuring();
        }
    }
}
