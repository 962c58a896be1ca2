using UnityEngine.Advertisements;
using misc;

namespace logic
{
    /// <summary>
    /// Ads wrapper over two networks, "ua" (UnityEngine.Advertisements) and "vg" (Vungle). Each
    /// request picks a network by the weights in PlayerData's AdNetworkPortion (set from the
    /// settings) and counts the request in AdNetworksCount. Neither SDK stand-in has an ad to play:
    /// Advertisement is never ready and Vungle offers no ad call, so every request ends unplayed and
    /// a rewarded request reports failure.
    /// </summary>
    public class AdNetworks
    {
        static readonly string[] NetworkNames = { "ua", "vg" };

        static AdNetworks _instance = null;

        /// <summary>
        /// Set while a rewarded request is under way, so that a second tap is dropped.
        /// </summary>
        bool _isAdShowing = false;

        private AdNetworks()
        {
        }

        public static AdNetworks Instance()
        {
            if (_instance == null)
            {
                _instance = new AdNetworks();
            }
            return _instance;
        }

        public void initialize()
        {
            _isAdShowing = false;
        }

        public void setPortions(int ua, int vg)
        {
            PlayerData.setAdNetworkPortion("ua", ua);
            PlayerData.setAdNetworkPortion("vg", vg);
        }

        public void resetAdShowing()
        {
            _isAdShowing = false;
        }

        /// <summary>
        /// Between stages, an interstitial is asked for with Common.probabilityForInterStageAd.
        /// </summary>
        public void showInterstitial()
        {
            if (G.random.NextDouble() >= Common.probabilityForInterStageAd)
            {
                return;
            }
            string network = pickNetwork();
            PlayerData.AddOneToAdNetworksCount(network, "interstitial");
            if (!isReady(network))
            {
                PlayerData.AddOneToAdNetworksCount(network, "interstitialFail");
            }
        }

        /// <summary>
        /// A rewarded video: onDone after it was watched to the end, onFail when none could be
        /// shown. alertText is the warning shown when the player stops the video early.
        /// </summary>
        public void showIncentivized(VoidFunc onDone, VoidFunc onFail, string alertText)
        {
            if (_isAdShowing)
            {
                return;
            }
            _isAdShowing = true;

            string network = pickNetwork();
            PlayerData.AddOneToAdNetworksCount(network, "incentivized");
            if (!isReady(network))
            {
                PlayerData.AddOneToAdNetworksCount(network, "incentivizedFail");
            }

            // Even a ready network has no play call in its stand-in, so the request ends here
            // unwatched.
            _isAdShowing = false;
            if (onFail != null)
            {
                onFail();
            }
        }

        bool isReady(string network)
        {
            if (network == "ua")
            {
                return Advertisement.IsReady();
            }
            return false;
        }

        /// <summary>
        /// A network drawn by the portions; a network with portion 0 is never drawn, and when every
        /// portion is 0 the first network is used.
        /// </summary>
        string pickNetwork()
        {
            int total = 0;
            foreach (string n in NetworkNames)
            {
                total += System.Math.Max(0, PlayerData.getAdNetworkPortion(n));
            }
            if (total <= 0)
            {
                return NetworkNames[0];
            }
            int r = G.random.Next(total);
            foreach (string n in NetworkNames)
            {
                r -= System.Math.Max(0, PlayerData.getAdNetworkPortion(n));
                if (r < 0)
                {
                    return n;
                }
            }
            return NetworkNames[0];
        }
    }
}
