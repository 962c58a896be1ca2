// Stand-in for the video-ad SDK (Vungle): only the members the game's scripts call.
// There is no ad player, so pausing and resuming only log.
using System;

public static class Vungle
{
    public static void onPause()
    {
        Console.WriteLine("[Vungle stand-in] onPause");
    }

    public static void onResume()
    {
        Console.WriteLine("[Vungle stand-in] onResume");
    }
}
