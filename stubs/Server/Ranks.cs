// Stand-in for the game's backend, part two: the daily stage ranking (/putdailyrankvalue,
// /getdailyrank), in the reply format that src/logic/StageRankCache.cs reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class Backend
    {
        /// <summary>
        /// A player's best run in one ranking: the lowest value put (the game puts the run time
        /// for a time goal and 100000 minus the points for the others), the first one on a tie.
        /// </summary>
        class RankEntry
        {
            public string srid;
            public long value;
            public int points;
            public int elapsedSeq;
            public string userName;
            public int userHero;
            /// <summary>
            /// The sequence of the put that set the value; -1 for an entrant with no value yet.
            /// </summary>
            public long order = -1;
        }

        long _putCount = 0;
        /// <summary>
        /// The entries of each ranking: a stage's ("chapterId"+"stageId") on a day, keyed by the
        /// UTC+9 date and the stage, or a contest league, keyed by its gradeTS.
        /// </summary>
        Dictionary<string, Dictionary<string, RankEntry>> _rankings = new Dictionary<string, Dictionary<string, RankEntry>>();
        Dictionary<string, string> _stageTypes = new Dictionary<string, string>();

        /// <summary>
        /// Keeps the value if it is the player's best in this ranking (an entrant who has only
        /// joined, order -1, takes any value).
        /// </summary>
        void putValue(Dictionary<string, RankEntry> entries, JsonNode request)
        {
            string srid = str(request, "srid");
            long value = num(request, "value");
            RankEntry entry;
            if (entries.TryGetValue(srid, out entry) && entry.order >= 0 && entry.value <= value)
            {
                return;
            }
            if (entry == null)
            {
                entry = new RankEntry();
                entry.srid = srid;
                entries.Add(srid, entry);
            }
            entry.value = value;
            entry.points = (int)num(request, "points");
            entry.elapsedSeq = (int)num(request, "elapsedSeq");
            entry.userName = str(request, "userName");
            entry.userHero = (int)num(request, "userHero");
            entry.order = _putCount++;
        }

        /// <summary>
        /// The entries that have a value, best (lowest value, then earliest) first.
        /// </summary>
        static List<RankEntry> ranked(Dictionary<string, RankEntry> entries)
        {
            return entries.Values.Where(e => e.order >= 0).OrderBy(e => e.value).ThenBy(e => e.order).ToList();
        }

        static JsonArray rankItems(List<RankEntry> ranked, int limit, bool withValue)
        {
            JsonArray items = new JsonArray();
            for (int i = 0; i < ranked.Count && i < limit; ++i)
            {
                JsonObject item = new JsonObject();
                item["rank"] = i + 1;
                item["name"] = ranked[i].userName;
                item["hero"] = ranked[i].userHero;
                item["points"] = ranked[i].points;
                item["elapsedSeq"] = ranked[i].elapsedSeq;
                if (withValue)
                {
                    item["value"] = ranked[i].value;
                }
                items.Add(item);
            }
            return items;
        }

        Dictionary<string, RankEntry> ranking(string key)
        {
            Dictionary<string, RankEntry> entries;
            if (!_rankings.TryGetValue(key, out entries))
            {
                entries = new Dictionary<string, RankEntry>();
                _rankings.Add(key, entries);
            }
            return entries;
        }

        Dictionary<string, RankEntry> dailyEntries(string stage)
        {
            return ranking(localDate(DateTime.UtcNow).ToString("yyyy-MM-dd") + "/" + stage);
        }

        Reply putDailyRankValue(JsonNode request)
        {
            string stage = str(request, "stage");
            _stageTypes[stage] = str(request, "type");
            putValue(dailyEntries(stage), request);
            return done();
        }

        /// <summary>
        /// Today's ranking of the stage: it runs from midnight to midnight (UTC+9).
        /// </summary>
        Reply getDailyRank(JsonNode request)
        {
            string stage = str(request, "stage");
            DateTime today = localDate(DateTime.UtcNow);
            string type;
            _stageTypes.TryGetValue(stage, out type);

            JsonObject reply = new JsonObject();
            reply["stage"] = stage;
            reply["type"] = type ?? string.Empty;
            reply["enable"] = true;
            reply["endTS"] = unixMS(localToUtc(today.AddDays(1)));
            reply["month"] = today.Month;
            reply["day"] = today.Day;
            reply["startH"] = 0;
            reply["endH"] = 24;
            reply["items"] = rankItems(ranked(dailyEntries(stage)), (int)num(request, "limit"), false);
            return Reply.ok(toJson(reply));
        }
    }
}
