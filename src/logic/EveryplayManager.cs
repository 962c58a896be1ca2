using Recorder;

namespace logic
{
    /// <summary>
    /// Gameplay-video recording and sharing over the video recorder SDK. A run is recorded only
    /// while the player's Record option (the Ready screen's RecordPlay toggle) is on.
    /// </summary>
    public static class EveryplayManager
    {
        public static void reset()
        {
            VideoRecorder.Reset();
        }

        public static void startRecording()
        {
            if (PlayerData.getOptionRecord() != 1)
            {
                return;
            }
            VideoRecorder.StartRecording();
        }

        public static void stopRecording()
        {
            VideoRecorder.StopRecording();
        }

        public static bool isRecording()
        {
            return VideoRecorder.IsRecording();
        }

        public static bool hasRecorded()
        {
            return VideoRecorder.HasRecording();
        }

        public static void setMetadata(string key, int value)
        {
            VideoRecorder.SetMetadata(key, value);
        }

        public static void show()
        {
            VideoRecorder.Show();
        }

        public static void showShare()
        {
            VideoRecorder.ShowSharing();
        }
    }
}
