// Stand-in for the game's backend, the REST API under /prod that logic.Networks calls: it keeps
// the attendance, notice confirmations, daily stage ranks, daily contests and coupon uses
// in memory and computes each reply from the requests it got. The reply formats that the game's
// code does not fix are the ones its parsers read: StageRankCache (/getdailyrank), DailyContestCache
// (/dc/*) and Shop (/askredeem, /getuserreward), as written at the top of those files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public partial class Backend
    {
        /// <summary>
        /// Days run in the players' time zone, UTC+9; the attendance day turns over at 4 a.m.
        /// ("restarts at 4 a.m. on Monday", logic.Text), the daily ranks at midnight.
        /// </summary>
        const int UtcOffsetHours = 9;
        const int DayStartHour = 4;

        static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        class User
        {
            public SortedSet<DateTime> attendedDays = new SortedSet<DateTime>();
        }

        string _dataPath;
        string _noticeFile;
        Dictionary<string, User> _users = new Dictionary<string, User>();
        Dictionary<long, HashSet<string>> _noticeConfirms = new Dictionary<long, HashSet<string>>();

        public Backend(string dataPath, string noticeFile)
        {
            _dataPath = dataPath;
            _noticeFile = noticeFile;
            initializeContests();
        }

        public Reply handle(string path, string body)
        {
            JsonNode request = body.Length > 0 ? JsonNode.Parse(body) : new JsonObject();
            switch (path)
            {
            // The login, purchases, sign-in and focus time are only taken: the game reads nothing
            // of them back, and clears its focus-time remainder only on the exact reply "ok".
            case "/login":
            case "/logpurchase":
            case "/google":
                return done();
            case "/addfocustime": return Reply.ok("\"ok\"");
            case "/getlatestnotice": return getLatestNotice(_noticeFile);
            case "/testgetlatestnotice": return getLatestNotice("testnotice.json");
            case "/confirmnotice": return confirmNotice(request);
            case "/getuserinfo": return getUserInfo(request);
            case "/getconfirmcount": return getConfirmCount(request);
            case "/askredeem": return askRedeem(request);
            case "/getuserreward": return getUserReward(request);
            case "/putdailyrankvalue": return putDailyRankValue(request);
            case "/getdailyrank": return getDailyRank(request);
            case "/attend": return attend(request);
            case "/dc/get": return dcGet(request);
            case "/dc/getnext": return dcGetNext(request);
            case "/dc/getrank": return dcGetRank(request);
            case "/dc/join": return dcJoin(request);
            case "/dc/putvalue": return dcPutValue(request);
            }
            return Reply.notFound();
        }

        // ------------------------------------------------------------------ helpers

        static string toJson(JsonNode node)
        {
            return node.ToJsonString(_jsonOptions);
        }

        static string str(JsonNode request, string key)
        {
            JsonNode v = request[key];
            return v == null ? string.Empty : v.GetValue<string>();
        }

        static long num(JsonNode request, string key)
        {
            JsonNode v = request[key];
            return v == null ? 0 : v.GetValue<long>();
        }

        User user(string srid)
        {
            User u;
            if (!_users.TryGetValue(srid, out u))
            {
                u = new User();
                _users.Add(srid, u);
            }
            return u;
        }

        JsonNode readData(string file)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(_dataPath, file)));
        }

        /// <summary>
        /// The attendance day that this moment falls in: it starts at 4 a.m. UTC+9.
        /// </summary>
        static DateTime attendanceDay(DateTime utc)
        {
            return utc.AddHours(UtcOffsetHours - DayStartHour).Date;
        }

        /// <summary>
        /// The calendar date (UTC+9) that this moment falls in; daily ranks and contests follow it.
        /// </summary>
        static DateTime localDate(DateTime utc)
        {
            return utc.AddHours(UtcOffsetHours).Date;
        }

        /// <summary>
        /// The moment (UTC) at which this UTC+9 date and hour begin.
        /// </summary>
        static DateTime localToUtc(DateTime local)
        {
            return DateTime.SpecifyKind(local.AddHours(-UtcOffsetHours), DateTimeKind.Utc);
        }

        static long unixMS(DateTime utc)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();
        }

        static Reply done()
        {
            return Reply.ok("{}");
        }

        // ------------------------------------------------------------------ players

        /// <summary>
        /// The player's role, as a JSON string: "SuperTester" or "Tester" for the srids listed in
        /// data/testers.json, "User" for everyone else.
        /// </summary>
        Reply getUserInfo(JsonNode request)
        {
            string srid = str(request, "srid");
            JsonNode role = readData("testers.json")[srid];
            return Reply.ok(JsonSerializer.Serialize(role == null ? "User" : role.GetValue<string>()));
        }

        // ------------------------------------------------------------------ notices

        /// <summary>
        /// The notices of the data file that have not ended, the latest (largest timestamp) first,
        /// each with the count of players who confirmed it; "[]" when there is none.
        /// </summary>
        Reply getLatestNotice(string file)
        {
            long now = unixMS(DateTime.UtcNow);
            List<JsonNode> notices = new List<JsonNode>();
            foreach (JsonNode notice in readData(file).AsArray())
            {
                if (num(notice, "end") < now)
                {
                    continue;
                }
                JsonNode copy = notice.DeepClone();
                copy["confCount"] = confirmCount(num(notice, "timestamp"));
                notices.Add(copy);
            }
            notices.Sort((a, b) => num(b, "timestamp").CompareTo(num(a, "timestamp")));
            return Reply.ok(toJson(new JsonArray(notices.ToArray())));
        }

        int confirmCount(long timestamp)
        {
            HashSet<string> srids;
            return _noticeConfirms.TryGetValue(timestamp, out srids) ? srids.Count : 0;
        }

        Reply confirmNotice(JsonNode request)
        {
            long timestamp = num(request, "timestamp");
            HashSet<string> srids;
            if (!_noticeConfirms.TryGetValue(timestamp, out srids))
            {
                srids = new HashSet<string>();
                _noticeConfirms.Add(timestamp, srids);
            }
            srids.Add(str(request, "srid"));
            return done();
        }

        /// <summary>
        /// How many players confirmed the notice, as a bare number.
        /// </summary>
        Reply getConfirmCount(JsonNode request)
        {
            return Reply.ok(confirmCount(num(request, "timestamp")).ToString());
        }

        // ------------------------------------------------------------------ attendance

        /// <summary>
        /// Records today's attendance. Weeks start on Monday: "cycle" is the number of weeks the
        /// player has attended in (this one included), "day" the days attended this week (today
        /// included), "reward" whether this is the first attendance today, "leftDays" the days
        /// left in this week after today.
        /// </summary>
        Reply attend(JsonNode request)
        {
            User u = user(str(request, "srid"));
            DateTime today = attendanceDay(DateTime.UtcNow);
            bool reward = u.attendedDays.Add(today);

            DateTime weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            int cycle = u.attendedDays.Select(d => d.AddDays(-(((int)d.DayOfWeek + 6) % 7))).Distinct().Count();
            int day = u.attendedDays.Count(d => d >= weekStart);
            int leftDays = 6 - (today - weekStart).Days;

            JsonObject reply = new JsonObject();
            reply["cycle"] = cycle;
            reply["day"] = day;
            reply["reward"] = reward;
            reply["leftDays"] = leftDays;
            return Reply.ok(toJson(reply));
        }
    }
}
