// Stand-in for the Unity Analytics API (UnityEngine.Analytics): only the members the game's
// scripts call. Nothing is sent anywhere: each call is logged as one line to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        TooManyItems
    }

    public static class Analytics
    {
        /// <summary>The most parameters one custom event may carry; the game's events use exactly this many.</summary>
        public const int MaxCustomEventParameters = 10;

        /// <summary>
        /// Records the event; more than MaxCustomEventParameters parameters give TooManyItems, and
        /// the event is not recorded.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (eventData.Count > MaxCustomEventParameters)
            {
                Record("rejected (TooManyItems): CustomEvent " + customEventName + " has " + eventData.Count + " parameters");
                return AnalyticsResult.TooManyItems;
            }

            StringBuilder line = new StringBuilder("CustomEvent " + customEventName);
            foreach (KeyValuePair<string, object> pair in eventData)
            {
                line.Append(' ').Append(pair.Key).Append('=')
                    .Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            Record(line.ToString());
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receipt,
            string signature)
        {
            Record(string.Format(CultureInfo.InvariantCulture,
                "Transaction productId={0} amount={1} currency={2} receipt={3} signature={4}",
                productId, amount, currency, receipt, signature));
            return AnalyticsResult.Ok;
        }

        private static void Record(string line)
        {
            Console.WriteLine("[Analytics stand-in] " + line);
        }
    }
}
