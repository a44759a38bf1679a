/*
 * Runs one recording session. The constructor fixes the captured rectangle, the DPI scale, a
 * timestamped temp directory and the list of media files; Start then creates the directory and
 * starts the clock. While recording, AddMouseMoveEvent and AddInputEvent store events converted
 * into video pixels, and TakeScreenshot hands work to the screenshot capturer. Pause and Resume
 * stop and restart the stopwatch, so GetCurrentVideoTime and the final duration leave out paused
 * time. After Stop fixes the duration, Save writes the event files and saves cursors, then fills
 * in durations and file sizes on the media items.
 */
using System.IO;
using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.WinApi;
using SymeRio.Models.Action;
using SymeRio.Models.Interactions;
using SymeRio.Models.Settings;
using SymeRio.Models.Upload;
using SymeRio.Models.Upload.MetaData;
using SymeRio.Services;
using SymeRio.Services.RawInput;
using SymeRio.Views.Windows.Recording;

namespace SymeRio.UnifiedRecorder
{
    public class VideoRecording
    {
        /// <summary>
        /// Null until Start. Its elapsed milliseconds give the current video time and, at Stop, the
        /// final duration.
        /// </summary>
        private Stopwatch? _stopWatch;
        private RecordingState _recordingState;
        private CursorCache _cursorCache;
        private ScreenshotImageCapturer _screenshotImageCapturer;
        private PreviewImageCapturer _previewImageCapturer;
        /// <summary>
        /// Milliseconds captured at Stop and written as the video duration, and as the audio
        /// duration when a microphone is set. Stays 0 if Stop runs before Start.
        /// </summary>
        private int _finalDuration;
        /// <summary>
        /// True when a microphone GUID was given. Decides whether an audio media item exists and
        /// whether it gets a duration.
        /// </summary>
        private bool _hasAudio;

        public RecordingState RecordingState => _recordingState;
        public RecordingSourceSelection RecordingSource { get; init; }
        public string BaseDir { get; init; }
        public bool DeleteFilesWhenStopped { get; set; }
        public double DpiScale { get; init; }
        public Rect SourceRect { get; init; }
        public RecordingType RecordingType => RecordingSource.Type;
        public AppSettings AppSettings { get; set; }
        public string MicrophoneGuid { get; init; }

        /// <summary>
        /// Each developer flag also needs developer mode, so with developer mode off both read
        /// false whatever their own setting.
        /// </summary>
        public bool DeveloperEnableCursorOnVideo =>
            AppSettings.DeveloperModeActive && AppSettings.DeveloperEnableCursorOnVideo;

        public bool DeveloperEnableScreenshotPreview =>
            AppSettings.DeveloperModeActive && AppSettings.DeveloperEnableScreenshotPreview;

        /// <summary>
        /// These names are appended to BaseDir by plain string concatenation, which relies on
        /// BaseDir ending with a directory separator.
        /// </summary>
        public const string FILENAME_VIDEO_MP4 = "capture.mp4";
        public const string FILENAME_AUDIO_M4A = "audio.m4a";
        public const string FILENAME_INPUT_EVENTS = "input_events.json";
        public const string FILENAME_MOUSE_PATH = "mouse_path.json";
        public const string FILENAME_PREFIX_CURSOR = "cursor_";
        public const string FILENAME_PREFIX_PREVIEW = "preview_";
        public const string FILENAME_PREFIX_SCREENSHOT = "screenshot_";
        /// <summary>
        /// Filled in the constructor with video, mouse path and input events, plus audio when a
        /// microphone is set. FinalizeMetadata later sets sizes and durations on these entries.
        /// </summary>
        public List<MediaItem> MediaItems { get; } = [];


        /// <summary>
        /// Mouse positions in video pixels. AddMouseMoveEvent skips a move whose time or position
        /// matches the last stored entry.
        /// </summary>
        private List<MouseMoveEvent>
            _mouseMoveList = [];

        private List<InputEvent> _inputEventTrackingList = [];


        public VideoRecording(RecordingSourceSelection recordingSource,
            string microphoneDeviceGuid, AppSettings appSettings)
        {
            RecordingSource = recordingSource;
            MicrophoneGuid = microphoneDeviceGuid;
            // DpiScale and SourceRect must be assigned before BuildVideoMetadata runs below, since
            // it divides the source size by the scale.
            DpiScale = DpiHelper.GetDpiScale(recordingSource.OwnerScreen);
            SourceRect = GetRecordedSourceRect(recordingSource);
            // Stores what ShallowCopy returns rather than the passed settings object.
            AppSettings = appSettings.ShallowCopy();

            // Setup recording directory
            var dirName = DateTime.Now.ToString("yyyyMMdd-HHmmss-ff");
            // The folder name is local time down to hundredths of a second. The trailing separator
            // lets file names be appended directly.
            BaseDir = Path.Combine(Constants.GENERAL.APP_TEMP_DIRECTORY, dirName) + Path.DirectorySeparatorChar;

            // Setup recording file metadata
            MediaItems.Add(new MediaItem(FILENAME_VIDEO_MP4, FileType.Video, BuildVideoMetadata()));
            MediaItems.Add(new MediaItem(FILENAME_MOUSE_PATH, FileType.MousePath));
            MediaItems.Add(new MediaItem(FILENAME_INPUT_EVENTS, FileType.InputEvents));
            // An empty or null GUID means recording without audio.
            _hasAudio = !string.IsNullOrEmpty(microphoneDeviceGuid);
            if (_hasAudio)
                MediaItems.Add(new MediaItem(FILENAME_AUDIO_M4A, FileType.Audio, new AudioMetadata()));

            // Init Helpers
            _cursorCache = new CursorCache(this);
            _screenshotImageCapturer = new ScreenshotImageCapturer(this);
            _previewImageCapturer = new PreviewImageCapturer(this);
        }

        /// <summary>
        /// Builds a fresh recording with the same source, microphone and settings. It gets a new
        /// directory, media items and helpers; no events, timing or state are carried over.
        /// </summary>
        public VideoRecording(VideoRecording rec) : this(rec.RecordingSource,
            rec.MicrophoneGuid, rec.AppSettings)
        {
        }


        /// <summary>
        /// Returns the captured rectangle in screen coordinates for the selected source. A window
        /// with empty bounds, or an unknown type, throws ArgumentException.
        /// </summary>
        private Rect GetRecordedSourceRect(RecordingSourceSelection src)
        {
            // Get recording source bounds using DPI aware values
            switch (src.Type)
            {
                case RecordingType.Display:
                    var rect = src.SelectedScreen.Bounds;
                    return new(rect.X, rect.Y, rect.Width, rect.Height);
                case RecordingType.Window:
                    var winBounds = WindowHelper.GetWindowBoundsDpiIndependent(src.SelectedWindowHwnd);
                    if (winBounds.IsEmpty)
                        throw new ArgumentException("Could not determine window bounds for the selected window.");
                    return winBounds;
                // The selected area is relative to its owner screen, so it is offset by the screen
                // origin: a screen at X 1920 and an area at X 100 give X 2020.
                case RecordingType.Area:
                    var screenRect = src.OwnerScreen.Bounds;
                    var mouseRect = src.SelectedArea;
                    return new(screenRect.X + mouseRect.X, screenRect.Y + mouseRect.Y, mouseRect.Width, mouseRect.Height);
                default:
                    throw new ArgumentException("Invalid recording type.");
            }
        }

        /// <summary>
        /// Capture size is the source size divided by the DPI scale and truncated, so a 1920 by
        /// 1080 source at scale 1.5 gives 1280 by 720. Duration is left for FinalizeMetadata.
        /// </summary>
        private VideoMetadata BuildVideoMetadata() => new()
        {
            Recorder = new RecorderMetadata(),
            RecordingType = EnumHelper.GetEnumDescription(RecordingType),
            Width = (int)SourceRect.Width,
            Height = (int)SourceRect.Height,
            CaptureWidth = (int)(SourceRect.Width / DpiScale),
            CaptureHeight = (int)(SourceRect.Height / DpiScale),
            ScaleFactor = DpiScale
        };

        /// <summary>
        /// Stopwatch milliseconds, which leave out paused spans; returns 0 before Start.
        /// </summary>
        public int GetCurrentVideoTime()
        {
            if (_stopWatch != null)
                return (int)_stopWatch.ElapsedMilliseconds;
            return 0;
        }

        public bool IsRecording() => _recordingState == RecordingState.Recording;


        /// <summary>
        /// Creates the directory first so later writes into BaseDir have a target. It then starts
        /// the clock, sets the Recording state and starts preview capture.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(BaseDir);
            _stopWatch = Stopwatch.StartNew();
            _recordingState = RecordingState.Recording;
            _previewImageCapturer.Start();
        }

        /// <summary>
        /// Freezes _finalDuration and stops preview capture. Save must follow so that the duration
        /// reaches the metadata.
        /// </summary>
        public void Stop()
        {
            if (_stopWatch != null)
            {
                _stopWatch.Stop();
                _finalDuration = (int)_stopWatch.ElapsedMilliseconds;
            }

            // Kick Image Preview task
            _previewImageCapturer.Stop();
        }

        /// <summary>
        /// Stopping the stopwatch keeps paused time out of the video time. Before Start, only the
        /// state changes.
        /// </summary>
        public void Pause()
        {
            _stopWatch?.Stop();
            _recordingState = RecordingState.Paused;
        }

        public void Resume()
        {
            _stopWatch?.Start();
            _recordingState = RecordingState.Recording;
        }




        /// <summary>
        /// Shifts a screen point to the source rectangle's origin, clamps it into the rectangle,
        /// divides by the DPI scale and truncates. With Left 100, Width 1920 and scale 1.5, screen
        /// X 400 becomes 200, X 50 becomes 0 and X 3000 becomes 1280.
        /// </summary>
        private VideoCoord ConvertScreenToVideoCoordinates(int screenX, int screenY)
        {
            var x = Math.Clamp(screenX - SourceRect.Left, 0, SourceRect.Width) / DpiScale;
            var y = Math.Clamp(screenY - SourceRect.Top, 0, SourceRect.Height) / DpiScale;
            return new((int)x, (int)y);
        }

        /// <summary>
        /// Records a mouse move in video pixels with the current cursor id, or 0 when the cache
        /// returns no cursor.
        /// </summary>
        internal void AddMouseMoveEvent(RawInputEvent rawInputEvent)
        {
            var cursor = _cursorCache.GetCurrentCursor();
            var videoCoord = ConvertScreenToVideoCoordinates(rawInputEvent.CursorScreenX, rawInputEvent.CursorScreenY);
            // Each move is compared only with the last kept event, so moves that truncate to the
            // same video pixel collapse into one point.
            if (_mouseMoveList.Count > 0)
            {
                var prevEvent = _mouseMoveList[^1];
                // Noop if an event with the same time or position already exists
                if (prevEvent.Time == rawInputEvent.TimestampMs || (prevEvent.X == videoCoord.X && prevEvent.Y == videoCoord.Y))
                    return;
            }

            var mouseMoveEvent = new MouseMoveEvent()
            {
                X = videoCoord.X,
                Y = videoCoord.Y,
                Time = rawInputEvent.TimestampMs,
                Cursor = cursor?.CursorId ?? 0
            };
            _mouseMoveList.Add(mouseMoveEvent);
        }

        /// <summary>
        /// Clones the GUI element so the caller's instance keeps its screen coordinates, then
        /// converts only its Rect's Left and Top into video pixels.
        /// </summary>
        internal void AddInputEvent(RawInputEvent rawInputEvent, InputEventGuiElement guiElement)
        {
            guiElement = guiElement.Clone();
            // Convert from screen to video space
            var convertedPos = ConvertScreenToVideoCoordinates(guiElement.Rect.Left, guiElement.Rect.Top);
            guiElement.Rect.Left = convertedPos.X;
            guiElement.Rect.Top = convertedPos.Y;

            // Avoid sending mouse button coordinates of 0,0 
            var videoCoord = ConvertScreenToVideoCoordinates(rawInputEvent.CursorScreenX, rawInputEvent.CursorScreenY);

            // The element position and the cursor position go through the same clamping, so points
            // outside the source land on its edge.
            var inputEvent = new InputEvent()
            {
                X = videoCoord.X,
                Y = videoCoord.Y,
                Time = rawInputEvent.TimestampMs,
                Event = rawInputEvent.EventCode,
                Key = rawInputEvent.UnicodeChar,
                Element = guiElement,
            };

            _inputEventTrackingList.Add(inputEvent);
        }


        /// <summary>
        /// Removes every FinishTyping event that follows the last EndTyping event. For example,
        /// [Click, EndTyping, FinishTyping, Key, FinishTyping] becomes [Click, EndTyping, Key].
        /// </summary>
        public void DiscardTrailingTypingEndEvents()
        {
            var lastEndTypingIndex = _inputEventTrackingList.FindLastIndex(inputEvent => inputEvent.Event == RawEventType.EndTyping);
            // Returns when no EndTyping exists (index -1) and also when the last EndTyping is the
            // very first event (index 0).
            if (lastEndTypingIndex <= 0)
                return;

            // Walking backwards keeps the remaining indices valid after each RemoveAt.
            for (var i = _inputEventTrackingList.Count - 1; i > lastEndTypingIndex; i--)
            {
                if (_inputEventTrackingList[i].Event == RawEventType.FinishTyping)
                {
                    _inputEventTrackingList.RemoveAt(i);
                }
            }

        }

        /// <summary>
        /// Falls back to the default arrow cursor when the cache has no current cursor, and passes
        /// the DPI scale on to the capturer.
        /// </summary>
        internal void TakeScreenshot(int time, int cursorScreenX, int cursorScreenY, string category)
        {
            var cursor = _cursorCache.GetCurrentCursor() ?? _cursorCache.GetDefaultArrowCursor();

            var file = _screenshotImageCapturer.TakeScreenshot(time, cursorScreenX, cursorScreenY, DpiScale, cursor,
                category);

            // The image is shown only in developer mode with screenshot preview enabled.
            if (DeveloperEnableScreenshotPreview)
                ScreenshotDebugWindow.LoadImage(file);
        }


        public void CreateRecordingDirectory() => Directory.CreateDirectory(BaseDir);

        /// <summary>
        /// Deletes the folder and everything in it. Any exception is swallowed, so the folder may
        /// still exist afterwards.
        /// </summary>
        public void DeleteRecordingDirectory()
        {
            if (Directory.Exists(BaseDir))
            {
                try
                {
                    Directory.Delete(BaseDir, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Order matters: the event files are written before FinalizeMetadata reads file sizes, and
        /// Stop must already have run so that the duration is set.
        /// </summary>
        public void Save()
        {
            SaveMouseAndInput();
            _cursorCache.SaveCustomCursors();
            FinalizeMetadata();
            JsonSerializer.Serialize(MediaItems, JSON_FORMAT_OPTION);
        }

        /// <summary>
        /// Input events go through JsonSerializer with the shared options. Mouse moves are written
        /// as a bracketed list, one MouseMoveEvent.ToString per line with commas between entries;
        /// an empty list gives just the two brackets. The using declaration disposes the writer
        /// when the method returns, which flushes the file.
        /// </summary>
        private void SaveMouseAndInput()
        {
            // Save input events (simple array)
            File.WriteAllText(BaseDir + FILENAME_INPUT_EVENTS,
                JsonSerializer.Serialize(_inputEventTrackingList, JSON_FORMAT_OPTION));

            // Save mouse move events (custom format)
            using var writer = new StreamWriter(BaseDir + FILENAME_MOUSE_PATH);
            writer.WriteLine("[");
            // Serialize without using JsonSerializer for performance
            for (int i = 0; i < _mouseMoveList.Count; i++)
            {
                var line = _mouseMoveList[i].ToString();
                writer.WriteLine(i < _mouseMoveList.Count - 1 ? line + "," : line);
            }

            writer.WriteLine("]");
        }

        /// <summary>
        /// Video and audio both get the same stopped-clock duration in milliseconds.
        /// </summary>
        private void FinalizeMetadata()
        {
            // Set duration for video and audio
            GetMetadataForType<VideoMetadata>(FileType.Video).Duration = _finalDuration;
            if (_hasAudio)
                GetMetadataForType<AudioMetadata>(FileType.Audio).Duration = _finalDuration;

            // Set file sizes
            foreach (var file in MediaItems)
            {
                // An item whose file isn't on disk keeps its current filesize, which is 0 unless
                // set elsewhere.
                var filename = BaseDir + file.filename;
                if (File.Exists(filename))
                    file.filesize = new FileInfo(filename).Length;
            }
        }


        /// <summary>
        /// Shared serializer settings: camelCase names, indented output, null properties left out,
        /// and NaN or infinity written as named literals instead of causing an error.
        /// </summary>
        private static JsonSerializerOptions JSON_FORMAT_OPTION = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
        };


        /// <summary>
        /// Finds the media item whose type string equals the description of fileType, the same text
        /// MediaItem's constructor stores, and casts its metadata to T. A missing item or null
        /// metadata shows a message box and throws InvalidOperationException; a mismatched T throws
        /// InvalidCastException.
        /// </summary>
        private T GetMetadataForType<T>(FileType fileType) where T : BaseMetadata
        {
            var type = EnumHelper.GetEnumDescription(fileType);
            var file = MediaItems.Find(file => file.type == type);
            if (file == null)
            {
                MessageBox.Show("Could not find metadata for " + type);
                throw new InvalidOperationException("Could not find metadata for " + type);
            }
            if (file.Metadata == null)
            {
                MessageBox.Show("Metadata for " + type + " is null");
                throw new InvalidOperationException("Metadata for " + type + " is null");
            }
            return (T)file.Metadata;
        }
        
    }
}
