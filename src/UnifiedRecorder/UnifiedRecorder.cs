using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;
using NAudio.Wave;
using ScreenRecorderLib;
using SymeRio.Helpers.Audio;
using SymeRio.Managers;
using SymeRio.Models.Interactions;
using SymeRio.Services.RawInput;

namespace SymeRio.UnifiedRecorder
{
    /// <summary>
    /// Runs one recording: the capture engine into capture.mp4, the chosen microphone into
    /// audio.m4a, and the mouse and keyboard input into the VideoRecording. Input while paused or
    /// while the mouse is over the control window is left out.
    /// </summary>
    public class UnifiedRecorder
    {
        private const string FILENAME_AUDIO_WAV = "audio.wav";

        private static readonly ILogger _logger = LoggingManager.GetLogger<UnifiedRecorder>();

        private readonly VideoRecording _videoRecording;
        private readonly Recorder _recorder;
        private readonly ManualResetEventSlim _recorderFinished = new();
        private readonly ManualResetEventSlim _microphoneStopped = new();
        private readonly TypingDetector _typingDetector = new();
        private WaveInEvent? _waveIn;
        private InputEventGuiElement _typingElement = new();
        private volatile bool _mouseHoveringRecorderWindow;

        public UnifiedRecorder(VideoRecording videoRecording, RecorderOptions options)
        {
            _videoRecording = videoRecording;
            _recorder = Recorder.CreateRecorder(options);
            // The engine finishes the file after Stop returns; Stop waits for one of these.
            _recorder.OnRecordingComplete += (sender, e) => _recorderFinished.Set();
            _recorder.OnRecordingFailed += (sender, e) =>
            {
                _logger.LogError("Screen recording failed: {Error}", e.Error);
                _recorderFinished.Set();
            };
        }

        /// <summary>
        /// The clock that times every input event starts after the engine and the microphone.
        /// </summary>
        public void Start()
        {
            _videoRecording.CreateRecordingDirectory();
            _recorder.Record(_videoRecording.BaseDir + VideoRecording.FILENAME_VIDEO_MP4);
            StartMicrophone();
            _videoRecording.Start();
            LowLevelAutomationThread.Subscribe(this);
        }

        /// <summary>
        /// Returns once every file is complete, so Save can follow; a cancelled recording's
        /// folder is deleted instead. The clock stops before the engine finishes its file.
        /// </summary>
        public void Stop()
        {
            LowLevelAutomationThread.Unsubscribe();
            foreach (var marker in _typingDetector.Finish())
                _videoRecording.AddInputEvent(marker, _typingElement);
            _videoRecording.Stop();

            _recorder.Stop();
            _recorderFinished.Wait();
            StopMicrophone();

            _videoRecording.DiscardTrailingTypingEndEvents();

            if (_videoRecording.DeleteFilesWhenStopped)
                _videoRecording.DeleteRecordingDirectory();
            else if (_waveIn != null)
                EncodeAudio();
        }

        public void Pause()
        {
            _recorder.Pause();
            _videoRecording.Pause();
        }

        public void Resume()
        {
            _recorder.Resume();
            _videoRecording.Resume();
        }

        public void SetMouseHoveringRecorderWindow(bool isHovering) => _mouseHoveringRecorderWindow = isHovering;

        internal int GetCurrentVideoTime() => _videoRecording.GetCurrentVideoTime();

        /// <summary>
        /// Called on the input worker, as are OnInput and everything they record.
        /// </summary>
        internal void OnMouseMove(RawInputEvent inputEvent)
        {
            if (_videoRecording.IsRecording())
                _videoRecording.AddMouseMoveEvent(inputEvent);
        }

        /// <summary>
        /// Left-out input does not reach the typing detector either, so a click on Pause does
        /// not end typing. A press of a mouse button also takes a screenshot.
        /// </summary>
        internal void OnInput(RawInputEvent inputEvent, InputEventGuiElement element)
        {
            if (_mouseHoveringRecorderWindow || !_videoRecording.IsRecording())
                return;

            foreach (var marker in _typingDetector.Next(inputEvent))
            {
                // The span's markers carry the element focused when typing began.
                if (marker.EventCode == RawEventType.StartTyping)
                    _typingElement = element;
                _videoRecording.AddInputEvent(marker, _typingElement);
            }
            _videoRecording.AddInputEvent(inputEvent, element);

            if (inputEvent.EventCode is RawEventType.LeftMouseDown or RawEventType.RightMouseDown or RawEventType.OtherMouseDown)
                _videoRecording.TakeScreenshot((int)inputEvent.TimestampMs, inputEvent.CursorScreenX, inputEvent.CursorScreenY, "click");
        }

        /// <summary>
        /// An empty id means no audio. An unknown id gives index -1, which WaveIn takes as the
        /// default microphone. The capture runs on while paused and its data is dropped then.
        /// </summary>
        private void StartMicrophone()
        {
            if (string.IsNullOrEmpty(_videoRecording.MicrophoneGuid))
                return;

            // Without a synchronization context WaveIn raises RecordingStopped on its own thread,
            // so Stop can wait for it on the UI thread.
            var uiContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            _waveIn = new WaveInEvent
            {
                DeviceNumber = MicrophoneHelper.GetMicrophoneIndex(_videoRecording.MicrophoneGuid),
                // The AAC encoder takes 44.1 or 48 kHz 16-bit PCM only.
                WaveFormat = new WaveFormat(44100, 1)
            };
            SynchronizationContext.SetSynchronizationContext(uiContext);

            var waveWriter = new WaveFileWriter(_videoRecording.BaseDir + FILENAME_AUDIO_WAV, _waveIn.WaveFormat);
            _waveIn.DataAvailable += (sender, e) =>
            {
                if (_videoRecording.IsRecording())
                    waveWriter.Write(e.Buffer, 0, e.BytesRecorded);
            };
            _waveIn.RecordingStopped += (sender, e) =>
            {
                waveWriter.Dispose();
                _microphoneStopped.Set();
            };
            _waveIn.StartRecording();
        }

        private void StopMicrophone()
        {
            if (_waveIn == null)
                return;
            _waveIn.StopRecording();
            _microphoneStopped.Wait();
            _waveIn.Dispose();
        }

        /// <summary>
        /// Encodes the wave to AAC in an MPEG-4 file and deletes the wave.
        /// </summary>
        private void EncodeAudio()
        {
            var wavPath = _videoRecording.BaseDir + FILENAME_AUDIO_WAV;
            using (var reader = new WaveFileReader(wavPath))
            using (var output = File.Create(_videoRecording.BaseDir + VideoRecording.FILENAME_AUDIO_M4A))
                MediaFoundationEncoder.EncodeToAac(reader, output);
            File.Delete(wavPath);
        }
    }
}
