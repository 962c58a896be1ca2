// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): only the members the game's scripts
// call. Nothing is sent anywhere: each call is logged as one line to the console.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Each event call formats its arguments with the invariant culture into one tagged console
    /// line through Record; progression tiers are joined with colons, and null tiers are left out.
    /// </summary>
    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    public enum GAProgressionStatus
    {
        Start,
        Fail,
        Complete
    }

    public static class GameAnalytics
    {
        public static void SetCustomId(string customId)
        {
            Record("SetCustomId " + customId);
        }

        public static void SetCustomDimension01(string dimension)
        {
            Record("SetCustomDimension01 " + dimension);
        }

        /// <summary>amount is in minor units (cents).</summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId,
            string cartType, string receipt, string signature)
        {
            Record(string.Format(CultureInfo.InvariantCulture,
                "Business currency={0} amount={1} itemType={2} itemId={3} cartType={4} receipt={5} signature={6}",
                currency, amount, itemType, itemId, cartType, receipt, signature));
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType,
            string itemId)
        {
            Record(string.Format(CultureInfo.InvariantCulture,
                "Resource {0} currency={1} amount={2} itemType={3} itemId={4}",
                flowType, currency, amount, itemType, itemId));
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01,
            string progression02 = null, string progression03 = null)
        {
            Record(string.Format(CultureInfo.InvariantCulture,
                "Progression {0} {1}", status, JoinTiers(progression01, progression02, progression03)));
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01,
            string progression02, string progression03, int score)
        {
            Record(string.Format(CultureInfo.InvariantCulture,
                "Progression {0} {1} score={2}", status, JoinTiers(progression01, progression02, progression03), score));
        }

        public static void NewDesignEvent(string eventId)
        {
            Record("Design " + eventId);
        }

        public static void NewDesignEvent(string eventId, float value)
        {
            Record(string.Format(CultureInfo.InvariantCulture, "Design {0} value={1}", eventId, value));
        }

        private static string JoinTiers(string progression01, string progression02, string progression03)
        {
            string tiers = progression01;
            if (progression02 != null)
            {
                tiers += ":" + progression02;
            }
            if (progression03 != null)
            {
                tiers += ":" + progression03;
            }
            return tiers;
        }

        private static void Record(string line)
        {
            Console.WriteLine("[GameAnalytics stand-in] " + line);
        }
    }
}
