using System;
using System.Collections.Generic;
using LitJson;
using misc;

namespace logic {
/// <summary>
/// Singleton for the daily contest (league challenge): the running contest, the next start, the
/// rankings per league entry, joining and playing. A league entry is keyed by gradeTS, the league
/// ("Gr01" rookie, "Gr02", "Gr03") followed by the contest timestamp, e.g. "Gr021700000000000".
/// The joined entry is kept in PlayerData's DailyContest keys: Str gradeTS ("(null)" when none)
/// and rewardName; Int crw1-3, crw30p (the joined contest's coin prizes), rewardCount,
/// contestPoint, ticketGr02, ticketGr03; and per gradeTS myRank (0 none, 1-100 the place, else
/// the top percent x 1000), totalCount, 30pValue, 1stElapsedSeq, 1stPoints. Joining refills the
/// blue hearts (PlayerData BlueHeart Count, DiaCost, CoinCost) that the contest runs spend.
/// A contest plays one stage of a Contest chapter of chapters.json, named by the contest reply.
///
/// The server's replies parsed here; timestamps are Unix ms:
///  POST /dc/get {srid, lastGradeTS}:
///   {"contest": null | {"timestamp": 1700000000000,  the contest's id and start
///                       "endTS": 1700003600000,      when it ends
///                       "enable": true,              false once it takes no more entries
///                       "desc": "...",               its title
///                       "stage": "C1S1",             chapter id + stage id of the stage it plays
///                       "month": 5, "day": 3,        its date
///                       "crw1": 3000, "crw2": 2000, "crw3": 1000, "crw30p": 500},
///    "result": null | {"gradeTS": "Gr011700000000000",   the finished entry lastGradeTS named
///                      "myRank": 12, "totalCount": 40,
///                      "rewardName": "ticketGr02",  contestPoint | ticketGr02 | ticketGr03
///                      "rewardCount": 1}}            0 = no reward; for contestPoint the points
///                                                    (10 1st, 7 2nd, 5 3rd, 3 top 30%)
///   "result" is sent only once the contest of lastGradeTS has ended.
///  POST /dc/getnext {}: {"timestamp": 1700086400000}   the next contest's start, 0 = none known
///  POST /dc/getrank {srid, gradeTS, limit}:
///   {"gradeTS": "Gr011700000000000", "type": "coin", "enable": true, "endTS": 1700003600000,
///    "myRank": 12, "totalCount": 40,     my place (0 = no value put yet) among all entrants
///    "30pValue": 99970,                  the "value" at the top-30% boundary (0 = none)
///    "items": [{"rank": 1, "name": "Player", "hero": 1, "points": 30, "elapsedSeq": 1234,
///               "value": 99970}, ...]}   best first (lowest value), at most `limit`
///  POST /dc/join {srid, gradeTS}: {"myRank": 0, "totalCount": 41}
///  POST /dc/putvalue: the reply is not read; the ranking is asked for again after it.
/// </summary>
public class DailyContestCache {
	public class ContestItem {
		public long timestamp;
		public long endTS;
		public bool enable;
		public string desc;
		public string stage;
		public int month;
		public int day;
		public int crw1;
		public int crw2;
		public int crw3;
		public int crw30p;
	}

	public class RankItem : StageRankCache.Item {
	}

	public class RankItems : StageRankCache.Ranks<RankItem> {
	}

	public static DailyContestCache _instance = null;

	private ContestItem _contest = null;
	private long _nextContestStartSec = 0;
	private bool _needToShowResult = false;
	private Dictionary<string, RankItems> _ranks = new Dictionary<string, RankItems>();
	private int _version = 0;

	private DailyContestCache() {
	}

	public static DailyContestCache Instance() {
		if (_instance == null) {
			_instance = new DailyContestCache();
		}
		return _instance;
	}

	/// <summary>
	/// Asks for the running contest (and the result of the joined one once it has ended); when no
	/// contest runs, asks for the next start too. whenDone runs after the last reply.
	/// </summary>
	public void requestDailyContest(Action whenDone = null) {
		Networks.Instance().DCGet(PlayerData.getDailyContest("gradeTS"), () => {
			if (_contest == null) {
				Networks.Instance().DCGetNext(whenDone);
			}
			else if (whenDone != null) {
				whenDone();
			}
		});
	}

	public void setContest(string json) {
		JsonData root = Helper.parseJsonObject(json);
		if (root == null) {
			return;
		}

		_contest = null;
		JsonData c = root.Keys.Contains("contest") ? root["contest"] : null;
		if (c != null) {
			ContestItem item = new ContestItem();
			item.timestamp = (long)c["timestamp"];
			item.endTS = (long)c["endTS"];
			item.enable = (bool)c["enable"];
			item.desc = (string)c["desc"];
			item.stage = (string)c["stage"];
			item.month = (int)c["month"];
			item.day = (int)c["day"];
			item.crw1 = (int)c["crw1"];
			item.crw2 = (int)c["crw2"];
			item.crw3 = (int)c["crw3"];
			item.crw30p = (int)c["crw30p"];
			_contest = item;
		}

		JsonData r = root.Keys.Contains("result") ? root["result"] : null;
		if (r != null) {
			string gradeTS = (string)r["gradeTS"];
			// Only the result of the entry still kept is taken, once; it is dropped once shown. Its
			// reward points or tickets are added here: the stage select widget shows the points as
			// it opens the result (the popup pays only the coin prizes).
			if (gradeTS == PlayerData.getDailyContest("gradeTS") && !_needToShowResult) {
				string rewardName = (string)r["rewardName"];
				int rewardCount = (int)r["rewardCount"];
				setMyRank(gradeTS, r);
				PlayerData.setDailyContest("rewardName", rewardName);
				PlayerData.setDailyContestInt("rewardCount", rewardCount);
				if (rewardCount > 0 && (rewardName == "contestPoint" || rewardName == "ticketGr02" || rewardName == "ticketGr03")) {
					PlayerData.setDailyContestInt(rewardName, PlayerData.getDailyContestInt(rewardName) + rewardCount);
				}
				_needToShowResult = true;
			}
		}
	}

	public void setNextContest(string json) {
		JsonData root = Helper.parseJsonObject(json);
		if (root == null) {
			return;
		}
		long ts = (long)root["timestamp"];
		_nextContestStartSec = (ts == 0) ? 0 : Helper.GetUtcSecFromUnixTimestamp(ts / 1000);
	}

	public void setRank(string json) {
		JsonData root = Helper.parseJsonObject(json);
		if (root == null) {
			return;
		}

		string gradeTS = (string)root["gradeTS"];
		RankItems ranks = new RankItems();
		ranks.read(root);
		ranks.version = ++_version;
		_ranks[gradeTS] = ranks;

		setMyRank(gradeTS, root);
		PlayerData.setDailyContestEachValue(gradeTS, "30pValue", (int)root["30pValue"]);
		JsonData list = root["items"];
		if (list.Count > 0) {
			PlayerData.setDailyContestEachValue(gradeTS, "1stElapsedSeq", (int)list[0]["elapsedSeq"]);
			PlayerData.setDailyContestEachValue(gradeTS, "1stPoints", (int)list[0]["points"]);
		}
	}

	public void joinContest(string gradeTS, string json) {
		JsonData root = Helper.parseJsonObject(json);
		if (root == null) {
			return;
		}
		setMyRank(gradeTS, root);
	}

	/// <summary>
	/// The running contest, or null. It stays after its end until a new reply replaces it.
	/// </summary>
	public ContestItem getContest() {
		return _contest;
	}

	/// <summary>
	/// The seconds left in the running contest (0 with none; negative once it has
	/// ended).
	/// </summary>
	public long secLeft() {
		if (_contest == null) {
			return 0;
		}
		return Helper.GetUtcSecFromUnixTimestamp(_contest.endTS / 1000) - Helper.GetUtcSec();
	}

	public int getContestPoint() {
		return PlayerData.getDailyContestInt("contestPoint");
	}

	public bool needToShowResult() {
		return _needToShowResult;
	}

	/// <summary>
	/// The next contest's start in Helper.GetUtcSec seconds, 0 when unknown.
	/// </summary>
	public long getNextContestStartSec() {
		return _nextContestStartSec;
	}

	/// <summary>
	/// The next contest's start as local "month.day. hour" text.
	/// </summary>
	public string getNextContestStartDate() {
		DateTime start = new DateTime(_nextContestStartSec * TimeSpan.TicksPerSecond, DateTimeKind.Utc).ToLocalTime();
		return string.Format(Text.dailyContestIconInfoOpenDate, start.Month, start.Day, start.Hour);
	}

	public RankItems getContestRanks(string gradeTS) {
		RankItems ranks;
		if (_ranks.TryGetValue(gradeTS, out ranks)) {
			return ranks;
		}
		return null;
	}

	/// <summary>
	/// Joins the league entry gradeTS of the running contest; false when no contest takes entries
	/// or a Gr02/Gr03 entry has no ticket. Entering the entry already joined again is free. A new
	/// entry spends its ticket, keeps the contest's prizes, refills the blue hearts and tells the
	/// server. The Gr01 entry fee is paid before this (Shop.payToEnterGr01).
	/// </summary>
	public bool requestJoin(string gradeTS) {
		if (_contest == null || !_contest.enable || secLeft() <= 0) {
			return false;
		}
		if (gradeTS == PlayerData.getDailyContest("gradeTS")) {
			return true;
		}

		string league = gradeTS.Substring(0, 4);
		if (league == "Gr02" || league == "Gr03") {
			string ticket = "ticket" + league;
			int tickets = PlayerData.getDailyContestInt(ticket);
			if (tickets <= 0) {
				return false;
			}
			PlayerData.setDailyContestInt(ticket, tickets - 1);
		}

		PlayerData.setDailyContest("gradeTS", gradeTS);
		PlayerData.setDailyContestInt("crw1", _contest.crw1);
		PlayerData.setDailyContestInt("crw2", _contest.crw2);
		PlayerData.setDailyContestInt("crw3", _contest.crw3);
		PlayerData.setDailyContestInt("crw30p", _contest.crw30p);

		PlayerData.setBlueHeart("Count", (int)Common.InitialBlueHearts);
		PlayerData.setBlueHeart("DiaCost", (int)Common.DiaCostForRefillOneBlueHeart);
		PlayerData.setBlueHeart("CoinCost", (int)Common.CoinCostForRefillOneBlueHeart);

		Networks.Instance().DCJoin(gradeTS, null);
		return true;
	}

	/// <summary>
	/// Starts the running contest's stage from the stage select screen.
	/// </summary>
	public void start() {
		SelectStage selectStage = ManagerScript.This.CurrentPlatform as SelectStage;
		if (selectStage == null || _contest == null) {
			return;
		}
		selectStage.PortalToGame.goToContestStage(_contest.stage);
	}

	/// <summary>
	/// Puts a contest run's value (lower is better) and then asks for the ranking again.
	/// </summary>
	public void putRankValue(string type, int value, int points, int elapsedSeq) {
		Networks.Instance().DCPutValue(type, value, points, elapsedSeq, (string text) => {
			Networks.Instance().DCGetRank(PlayerData.getDailyContest("gradeTS"));
		});
	}

	/// <summary>
	/// Called once the result was shown: drops the finished entry, so that its result is not asked
	/// for and shown again.
	/// </summary>
	public void confirmShowCurrentContestResult() {
		if (!_needToShowResult) {
			return;
		}
		_needToShowResult = false;
		PlayerData.setDailyContest("gradeTS", "(null)");
	}

	/// <summary>
	/// Keeps the entry's "myRank" and "totalCount" of a reply; myRank as the views read it: 0
	/// unranked, the place up to 100, beyond it the top percent (1..99) x 1000.
	/// </summary>
	static void setMyRank(string gradeTS, JsonData reply) {
		int place = (int)reply["myRank"];
		int totalCount = (int)reply["totalCount"];
		int myRank = place;
		if (place > 100 && totalCount > 0) {
			myRank = System.Math.Max(1, System.Math.Min(99, place * 100 / totalCount)) * 1000;
		}
		PlayerData.setDailyContestEachValue(gradeTS, "myRank", myRank);
		PlayerData.setDailyContestEachValue(gradeTS, "totalCount", totalCount);
	}
}

}
