// Stand-in for the ads SDK namespace (UnityEngine.Advertisements). The game's scripts only import
// the namespace; this class reports that there is nothing to show.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>Always false: the stand-in has no ads service.</summary>
        public static bool isInitialized
        {
            get { return false; }
        }

        /// <summary>Always false: no ad is ever available.</summary>
        public static bool IsReady()
        {
            return false;
        }
    }
}
