// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): only the members the game's
// scripts call. Every placement has a blank ad, which is shown at once and watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        /// <summary>Called with how the ad ended.</summary>
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>True: a blank ad is ready for every placement.</summary>
        public static bool IsReady(string placementId)
        {
            return true;
        }

        /// <summary>Plays a blank ad, which lasts no time, and reports it Finished.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("[Unity Ads stand-in] Show(" + placementId + "): a blank ad, watched to the end");
            showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
