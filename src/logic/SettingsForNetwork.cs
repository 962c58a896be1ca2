/*
 * Static test values for notices and server events, which start off, empty, or at version 1.
 */
namespace logic
{
    public static class SettingsForNetwork
    {
        public static bool isTestNotice = false;
        public static string testEventStage = string.Empty;

        public static int testServerEventVersion = 1;
        public static string testServerEventStage = string.Empty;
    }
}
