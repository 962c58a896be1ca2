// Stand-in for the gameplay-video recording SDK, for the game's EveryplayManager to call. It keeps
// the recording state in memory; nothing is captured, and there is no video service, so the
// metadata is dropped and showing and sharing only log.
using System;

namespace Recorder
{
    public static class VideoRecorder
    {
        private static bool _isRecording;
        private static bool _hasRecording;

        /// <summary>Starts a new recording, dropping the previous one.</summary>
        public static void StartRecording()
        {
            if (_isRecording)
            {
                return;
            }
            _isRecording = true;
            _hasRecording = false;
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

        /// <summary>Stops any recording and drops the recording.</summary>
        public static void Reset()
        {
            _isRecording = false;
            _hasRecording = false;
        }
    }
}
