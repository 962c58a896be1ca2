// Stand-in for the video-ad SDK (Vungle): only the members the game's scripts call. An ad is
// always available: a blank one, played at once and watched to the end. Pausing and resuming
// only log.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs : EventArgs
{
    /// <summary>True when the ad was watched to the end.</summary>
    public bool IsCompletedView { get; set; }
}

public static class Vungle
{
    /// <summary>Raised when an ad played by playAdWithOptions ends.</summary>
    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    public static bool isAdvertAvailable()
    {
        return true;
    }

    /// <summary>Plays a blank ad, which lasts no time, and raises onAdFinishedEvent as a completed view.</summary>
    public static void playAdWithOptions(Dictionary<string, object> options)
    {
        Console.WriteLine("[Vungle stand-in] playAdWithOptions: a blank ad, watched to the end");
        onAdFinishedEvent(new AdFinishedEventArgs { IsCompletedView = true });
    }

    public static void onPause()
    {
        Console.WriteLine("[Vungle stand-in] onPause");
    }

    public static void onResume()
    {
        Console.WriteLine("[Vungle stand-in] onResume");
    }
}
