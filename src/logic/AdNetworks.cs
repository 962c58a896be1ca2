using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using misc;

namespace logic
{
    /// <summary>
    /// Ads wrapper over two networks, "ua" (UnityEngine.Advertisements) and "vg" (Vungle). Each
    /// request picks a network by the weights in PlayerData's AdNetworkPortion (set from the
    /// settings) and counts the request in AdNetworksCount. An ad is shown through the network
    /// drawn; when that network has none ready, the request fails.
    /// </summary>
    public class AdNetworks
    {
        static readonly string[] NetworkNames = { "ua", "vg" };

        static AdNetworks _instance = null;

        /// <summary>
        /// Set from the request until the network tells that the ad ended, so that a second tap
        /// is dropped.
        /// </summary>
        bool _isAdShowing = false;

        /// <summary>
        /// What to do when the ad last shown ends: Finished gives its reward, Failed its failure,
        /// Skipped neither.
        /// </summary>
        Action<ShowResult> _onAdEnd = null;

        private AdNetworks()
        {
            Vungle.onAdFinishedEvent += onVungleAdFinished;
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
            show("interstitial", null, null, null);
        }

        /// <summary>
        /// A rewarded video: onDone after it was watched to the end, onFail when none could be
        /// shown. alertText is the warning shown when the player stops the video early.
        /// </summary>
        public void showIncentivized(VoidFunc onDone, VoidFunc onFail, string alertText)
        {
            show("incentivized", onDone, onFail, alertText);
        }

        /// <summary>
        /// Shows an ad of the kind ("interstitial", or "incentivized" with its alertText) through
        /// a drawn network, counting the request under kind and an ad not shown under kind + "Fail".
        /// </summary>
        void show(string kind, VoidFunc onDone, VoidFunc onFail, string alertText)
        {
            if (_isAdShowing)
            {
                return;
            }
            _isAdShowing = true;

            string network = pickNetwork();
            PlayerData.AddOneToAdNetworksCount(network, kind);
            _onAdEnd = (ShowResult result) =>
            {
                _isAdShowing = false;
                if (result == ShowResult.Finished && onDone != null)
                {
                    onDone();
                }
                if (result == ShowResult.Failed)
                {
                    PlayerData.AddOneToAdNetworksCount(network, kind + "Fail");
                    if (onFail != null)
                    {
                        onFail();
                    }
                }
            };

            bool incentivized = alertText != null;
            if (network == "ua")
            {
                string placement = incentivized ? "rewardedVideo" : "video";
                if (Advertisement.IsReady(placement))
                {
                    Advertisement.Show(placement, new ShowOptions { resultCallback = _onAdEnd });
                    return;
                }
            }
            else if (Vungle.isAdvertAvailable())
            {
                Dictionary<string, object> options = new Dictionary<string, object>();
                options["incentivized"] = incentivized;
                if (incentivized)
                {
                    options["alertTitle"] = Text.vungle_alertTitle;
                    options["alertText"] = alertText;
                    options["closeText"] = Text.vungle_closeText;
                    options["continueText"] = Text.vungle_continueText;
                }
                Vungle.playAdWithOptions(options);
                return;
            }
            _onAdEnd(ShowResult.Failed);
        }

        /// <summary>
        /// A Vungle ad left before its end counts as skipped.
        /// </summary>
        void onVungleAdFinished(AdFinishedEventArgs args)
        {
            _onAdEnd(args.IsCompletedView ? ShowResult.Finished : ShowResult.Skipped);
        }

        /// <summary>
        /// A network drawn by the portions; a network with portion 0 is never drawn, and when every
        /// portion is 0 the first network is used.
        /// </summary>
        string pickNetwork()
        {
            List<int> portions = new List<int>();
            int total = 0;
            foreach (string n in NetworkNames)
            {
                portions.Add(System.Math.Max(0, PlayerData.getAdNetworkPortion(n)));
                total += portions[portions.Count - 1];
            }
            if (total <= 0)
            {
                return NetworkNames[0];
            }
            return NetworkNames[new DiscreteDistributionRnd(portions).Next(G.random)];
        }
    }
}
