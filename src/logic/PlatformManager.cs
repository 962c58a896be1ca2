using System;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace logic
{
    /// <summary>
    /// Sign-in and achievements over the game-services SDK, and the community page.
    /// </summary>
    public static class PlatformManager
    {
        static readonly string CafeURL = "https://cafe.example";

        public static bool isAuthenticated()
        {
            return PlayGamesPlatform.IsAuthenticated();
        }

        /// <summary>
        /// silent signs in without showing the SDK's sign-in screen.
        /// </summary>
        public static void login(Action<bool> onDone, bool silent)
        {
            PlayGamesPlatform.Authenticate(onDone, silent);
        }

        public static void logout()
        {
            PlayGamesPlatform.SignOut();
        }

        public static string getSocialUserName()
        {
            return PlayGamesPlatform.GetUserDisplayName();
        }

        /// <summary>
        /// The signed-in player's id, or null.
        /// </summary>
        public static string getID()
        {
            return PlayGamesPlatform.GetUserId();
        }

        public static void getServerAuthCode(Action<CommonStatusCodes, string> onDone)
        {
            PlayGamesPlatform.GetServerAuthCode(onDone);
        }

        public static void showAchievement(Action<bool> onDone)
        {
            PlayGamesPlatform.ShowAchievementsUI(onDone);
        }

        public static void showCafe()
        {
            Application.OpenURL(CafeURL);
        }
    }
}
