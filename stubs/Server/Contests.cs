// Stand-in for the game's backend, part three: the daily contest (/dc/get, /dc/getnext,
// /dc/getrank, /dc/join, /dc/putvalue), in the reply formats that src/logic/DailyContestCache.cs
// reads. Contests follow each other without a gap, SERVER_CONTEST_MINUTES long (default a day),
// counted from midnight UTC+9; each plays a stage of data/contest.json in turn. A contest has three
// leagues, each ranked on its own: its gradeTS is the league ("Gr01", "Gr02", "Gr03") followed by
// the contest's timestamp (its start in Unix ms).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class Backend
    {
        int _contestMinutes;

        void initializeContests()
        {
            string minutes = Environment.GetEnvironmentVariable("SERVER_CONTEST_MINUTES");
            _contestMinutes = string.IsNullOrEmpty(minutes) ? 24 * 60 : Math.Max(1, int.Parse(minutes));
        }

        /// <summary>
        /// The start (UTC) of the contest running at this moment.
        /// </summary>
        DateTime contestStart(DateTime utc)
        {
            DateTime midnight = localToUtc(localDate(utc));
            int index = (int)((utc - midnight).TotalMinutes / _contestMinutes);
            return midnight.AddMinutes((double)index * _contestMinutes);
        }

        /// <summary>
        /// The contest's stage from data/contest.json: the stages take turns, one a contest.
        /// </summary>
        JsonNode contestStage(DateTime start)
        {
            JsonArray stages = readData("contest.json")["stages"].AsArray();
            long index = unixMS(start) / 60000 / _contestMinutes;
            return stages[(int)(index % stages.Count)];
        }

        static long timestampOf(string gradeTS)
        {
            long timestamp;
            return gradeTS.Length > 4 && long.TryParse(gradeTS.Substring(4), out timestamp) ? timestamp : 0;
        }

        long contestEnd(long timestamp)
        {
            return timestamp + (long)_contestMinutes * 60000;
        }

        static int place(List<RankEntry> ranked, string srid)
        {
            return ranked.FindIndex(e => e.srid == srid) + 1;
        }

        /// <summary>
        /// The places that make the top 30% of the ranked entrants (at least the first).
        /// </summary>
        static int top30Places(int rankedCount)
        {
            return Math.Max(1, (rankedCount * 30 + 99) / 100);
        }

        /// <summary>
        /// The running contest, and the result of the entry lastGradeTS once its contest has
        /// ended: Gr01 and Gr02 give the next league's ticket to their top 30%, Gr03 contest points
        /// (10, 7 and 5 to the first three, 3 to the rest of the top 30%).
        /// </summary>
        Reply dcGet(JsonNode request)
        {
            DateTime now = DateTime.UtcNow;
            DateTime start = contestStart(now);
            JsonNode settings = readData("contest.json");
            DateTime local = start.AddHours(UtcOffsetHours);

            JsonObject contest = new JsonObject();
            contest["timestamp"] = unixMS(start);
            contest["endTS"] = contestEnd(unixMS(start));
            contest["enable"] = true;
            contest["desc"] = (string)settings["desc"];
            contest["stage"] = (string)contestStage(start)["stage"];
            contest["month"] = local.Month;
            contest["day"] = local.Day;
            foreach (string prize in new[] { "crw1", "crw2", "crw3", "crw30p" })
            {
                contest[prize] = (int)settings[prize];
            }

            JsonObject reply = new JsonObject();
            reply["contest"] = contest;
            reply["result"] = null;

            string gradeTS = str(request, "lastGradeTS");
            long timestamp = timestampOf(gradeTS);
            if (timestamp > 0 && contestEnd(timestamp) <= unixMS(now))
            {
                List<RankEntry> ranked = Backend.ranked(ranking(gradeTS));
                int myPlace = place(ranked, str(request, "srid"));
                bool top30 = myPlace > 0 && myPlace <= top30Places(ranked.Count);
                string name = gradeTS.StartsWith("Gr03") ? "contestPoint" : gradeTS.StartsWith("Gr02") ? "ticketGr03" : "ticketGr02";
                int count = !top30 ? 0
                    : name != "contestPoint" ? 1
                    : myPlace == 1 ? 10 : myPlace == 2 ? 7 : myPlace == 3 ? 5 : 3;

                JsonObject result = new JsonObject();
                result["gradeTS"] = gradeTS;
                result["myRank"] = myPlace;
                result["totalCount"] = ranking(gradeTS).Count;
                result["rewardName"] = name;
                result["rewardCount"] = count;
                reply["result"] = result;
            }
            return Reply.ok(toJson(reply));
        }

        Reply dcGetNext(JsonNode request)
        {
            DateTime next = contestStart(DateTime.UtcNow).AddMinutes(_contestMinutes);
            JsonObject reply = new JsonObject();
            reply["timestamp"] = unixMS(next);
            return Reply.ok(toJson(reply));
        }

        Reply dcJoin(JsonNode request)
        {
            string gradeTS = str(request, "gradeTS");
            string srid = str(request, "srid");
            Dictionary<string, RankEntry> entries = ranking(gradeTS);
            if (!entries.ContainsKey(srid))
            {
                RankEntry entry = new RankEntry();
                entry.srid = srid;
                entries.Add(srid, entry);
            }
            JsonObject reply = new JsonObject();
            reply["myRank"] = place(ranked(entries), srid);
            reply["totalCount"] = entries.Count;
            return Reply.ok(toJson(reply));
        }

        /// <summary>
        /// A run's value in the player's league entry; a player who had not joined joins with it.
        /// </summary>
        Reply dcPutValue(JsonNode request)
        {
            string gradeTS = str(request, "gradeTS");
            _stageTypes[gradeTS] = str(request, "type");
            putValue(ranking(gradeTS), request);
            return done();
        }

        Reply dcGetRank(JsonNode request)
        {
            string gradeTS = str(request, "gradeTS");
            long timestamp = timestampOf(gradeTS);
            Dictionary<string, RankEntry> entries = ranking(gradeTS);
            List<RankEntry> ranked = Backend.ranked(entries);
            string type;
            if (!_stageTypes.TryGetValue(gradeTS, out type))
            {
                type = (string)contestStage(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime)["type"];
            }

            JsonObject reply = new JsonObject();
            reply["gradeTS"] = gradeTS;
            reply["type"] = type;
            reply["enable"] = unixMS(DateTime.UtcNow) < contestEnd(timestamp);
            reply["endTS"] = contestEnd(timestamp);
            reply["myRank"] = place(ranked, str(request, "srid"));
            reply["totalCount"] = entries.Count;
            reply["30pValue"] = ranked.Count == 0 ? 0 : ranked[top30Places(ranked.Count) - 1].value;
            reply["items"] = rankItems(ranked, (int)num(request, "limit"), true);
            return Reply.ok(toJson(reply));
        }
    }
}
