// Stand-in for the game's backend, part four: coupons (/askredeem) and the offer wall's diamonds
// (/getuserreward), in the reply formats that src/logic/Shop.cs reads. The coupons are in
// data/coupons.json; the offer wall's earnings per srid in data/offerwall.json (the offer wall
// stand-in has no offers, so it is empty unless a person adds some).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class Backend
    {
        Dictionary<string, HashSet<string>> _couponUses = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, int> _offerWallGiven = new Dictionary<string, int>();

        /// <summary>
        /// "no" for an unknown or expired coupon, "already" when this player used it, "limit" when
        /// it has been used "limit" times, else "ok" with its reward.
        /// </summary>
        Reply askRedeem(JsonNode request)
        {
            string srid = str(request, "srid");
            string code = str(request, "code").Trim();
            JsonNode coupon = null;
            foreach (KeyValuePair<string, JsonNode> pair in readData("coupons.json").AsObject())
            {
                if (string.Equals(pair.Key, code, StringComparison.OrdinalIgnoreCase))
                {
                    coupon = pair.Value;
                }
            }

            HashSet<string> uses;
            if (!_couponUses.TryGetValue(code, out uses))
            {
                uses = new HashSet<string>();
            }

            JsonObject reply = new JsonObject();
            if (coupon == null || DateTime.Parse((string)coupon["end"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) < DateTime.UtcNow)
            {
                reply["result"] = "no";
            }
            else if (uses.Contains(srid))
            {
                reply["result"] = "already";
            }
            else if (uses.Count >= (int)coupon["limit"])
            {
                reply["result"] = "limit";
            }
            else
            {
                uses.Add(srid);
                _couponUses[code] = uses;
                reply["result"] = "ok";
                reply["item"] = (string)coupon["item"];
                reply["count"] = (int)coupon["count"];
            }
            return Reply.ok(toJson(reply));
        }

        /// <summary>
        /// The offer-wall diamonds the player earned and has not been given yet; they count as
        /// given once answered.
        /// </summary>
        Reply getUserReward(JsonNode request)
        {
            string srid = str(request, "srid");
            JsonNode earned = readData("offerwall.json")[srid];
            int given;
            _offerWallGiven.TryGetValue(srid, out given);
            int diamonds = Math.Max(0, (earned == null ? 0 : (int)earned) - given);
            _offerWallGiven[srid] = given + diamonds;

            JsonObject reply = new JsonObject();
            reply["diamonds"] = diamonds;
            return Reply.ok(toJson(reply));
        }
    }
}
