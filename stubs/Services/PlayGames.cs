// Stand-in for the Google Play Games sign-in SDK (GooglePlayGames): the status codes the game's
// scripts name, plus a small local sign-in for the game's PlatformManager wrapper to call. There
// is no sign-in service: the player signs in locally under the name in the PLAYER_NAME
// environment variable (or "Player"); there is no auth server and no achievements UI.
using System;

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        Error
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public static class PlayGamesPlatform
    {
        private static string _playerName;

        public static bool IsAuthenticated()
        {
            return _playerName != null;
        }

        /// <summary>Signs in the local player at once and answers true, silent or not.</summary>
        public static void Authenticate(Action<bool> onDone, bool silent)
        {
            _playerName = Environment.GetEnvironmentVariable("PLAYER_NAME") ?? "Player";
            Console.WriteLine("[PlayGames stand-in] signed in locally as " + _playerName + (silent ? " (silent)" : ""));
            onDone(true);
        }

        public static void SignOut()
        {
            _playerName = null;
            Console.WriteLine("[PlayGames stand-in] signed out");
        }

        /// <summary>The local player's name, or null when not signed in.</summary>
        public static string GetUserDisplayName()
        {
            return _playerName;
        }

        /// <summary>"local:" + the player's name, or null when not signed in.</summary>
        public static string GetUserId()
        {
            return _playerName == null ? null : "local:" + _playerName;
        }

        /// <summary>
        /// There is no auth server: answers Error, with no code.
        /// </summary>
        public static void GetServerAuthCode(Action<CommonStatusCodes, string> onDone)
        {
            Console.WriteLine("[PlayGames stand-in] GetServerAuthCode: no auth server");
            onDone(CommonStatusCodes.Error, null);
        }

        /// <summary>There is no achievements UI: answers false.</summary>
        public static void ShowAchievementsUI(Action<bool> onDone)
        {
            Console.WriteLine("[PlayGames stand-in] ShowAchievementsUI: no achievements UI");
            onDone(false);
        }
    }
}
