// Stand-in for the gameplay-video recording SDK, for the game's EveryplayManager to call. It keeps
// the recording state and metadata in memory; nothing is captured, and there is no video service,
// so showing and sharing only log.
using System;
using System.Collections.Generic;

namespace Recorder
{
    public static class VideoRecorder
    {
        private static readonly Dictionary<string, int> _metadata = new Dictionary<string, int>();
        private static bool _isRecording;
        private static bool _hasRecording;

        /// <summary>The metadata set on the current recording.</summary>
        public static IReadOnlyDictionary<string, int> Metadata
        {
            get { return _metadata; }
        }

        /// <summary>Starts a new recording, dropping the previous one and its metadata.</summary>
        public static void StartRecording()
        {
            if (_isRecording)
            {
                return;
            }
            _isRecording = true;
            _hasRecording = false;
            _metadata.Clear();
            Console.WriteLine("[VideoRecorder stand-in] recording started");
        }

        public static void StopRecording()
        {
            if (!_isRecording)
            {
                return;
            }
            _isRecording = false;
            _hasRecording = true;
            Console.WriteLine("[VideoRecorder stand-in] recording stopped");
        }

        public static bool IsRecording()
        {
            return _isRecording;
        }

        /// <summary>True once a recording was started and stopped.</summary>
        public static bool HasRecording()
        {
            return _hasRecording;
        }

        public static void SetMetadata(string key, int value)
        {
            if (key == null)
            {
                return;
            }
            _metadata[key] = value;
        }

        public static void ShowSharing()
        {
            Console.WriteLine("[VideoRecorder stand-in] ShowSharing: no video service"
                + (_hasRecording ? "" : ", and no recording"));
        }

        public static void Show()
        {
            Console.WriteLine("[VideoRecorder stand-in] Show: no video service");
        }

        /// <summary>Stops any recording and drops the recording and its metadata.</summary>
        public static void Reset()
        {
            _isRecording = false;
            _hasRecording = false;
            _metadata.Clear();
        }
    }
}
