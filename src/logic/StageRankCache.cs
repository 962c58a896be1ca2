using System.Collections.Generic;
using LitJson;

namespace logic {
/// <summary>
/// Singleton that keeps the latest daily stage ranking per stage ("chapterId"+"stageId") from the
/// server's /getdailyrank reply. Every reply taken raises the version of its list, which the rank
/// views compare to know when to redraw.
///
/// The server's reply to POST /getdailyrank {stage, limit, srid}:
///   {"stage": "W1S1",            the stage asked for
///    "type": "coin",             the stage's goal type: time, coin, item or monster
///    "enable": true,             false once today's ranking is closed
///    "endTS": 1700000000000,     when today's ranking closes, in Unix milliseconds
///    "month": 5, "day": 3,       the ranking's date
///    "startH": 0, "endH": 24,    the ranking's hours on that date
///    "items": [                  the best `limit` players, best first; best = lowest "value"
///      {"rank": 1, "name": "Player", "hero": 1, "points": 30, "elapsedSeq": 1234}, ...]}
///   "points" is the goal count and "elapsedSeq" the run time in fixed steps, as put by
///   /putdailyrankvalue. A time stage shows the time as its score, the others the points.
/// </summary>
public class StageRankCache {
	public class Item {
		public int rank;
		public string name;
		public string score;
		public int hero;
	}

	/// <summary>
	/// A ranking as a rank reply gives it: "enable", "endTS" and the "items", best first, each
	/// scored by the reply's goal "type". version is the cache's count of replies taken.
	/// </summary>
	public class Ranks<T> where T : Item, new() {
		public int version;
		public bool enable;
		public long endTS;
		public List<T> items = new List<T>();

		public void read(JsonData root) {
			string type = (string)root["type"];
			enable = (bool)root["enable"];
			endTS = (long)root["endTS"];
			JsonData list = root["items"];
			for (int i = 0; i < list.Count; ++i) {
				JsonData jd = list[i];
				T item = new T();
				item.rank = (int)jd["rank"];
				item.name = (string)jd["name"];
				item.hero = (int)jd["hero"];
				item.score = toScore(type, (int)jd["points"], (int)jd["elapsedSeq"]);
				items.Add(item);
			}
		}
	}

	public class Items : Ranks<Item> {
		public int month;
		public int day;
		public int startH;
		public int endH;
	}

	public static StageRankCache _instance = null;

	private Dictionary<string, Items> _ranks = new Dictionary<string, Items>();
	private int _version = 0;

	private StageRankCache() {
	}

	/// <summary>
	/// A reply that cannot be parsed or names no stage leaves the lists as they were.
	/// </summary>
	public void setStageRank(string json) {
		JsonData root = misc.Helper.parseJsonObject(json);
		if (root == null || !root.Keys.Contains("stage")) {
			return;
		}

		Items items = new Items();
		items.read(root);
		items.month = (int)root["month"];
		items.day = (int)root["day"];
		items.startH = (int)root["startH"];
		items.endH = (int)root["endH"];
		items.version = ++_version;
		_ranks[(string)root["stage"]] = items;
	}

	/// <summary>
	/// The latest list of the stage, or null before any reply for it.
	/// </summary>
	public Items getStageRanks(string stage) {
		Items items;
		if (_ranks.TryGetValue(stage, out items)) {
			return items;
		}
		return null;
	}

	/// <summary>
	/// The score text of a rank entry: the run time ("mm:ss.cc") for a time goal, else the points.
	/// </summary>
	static string toScore(string type, int points, int elapsedSeq) {
		if (type == "time") {
			return misc.Helper.GetTimerTime((int)(elapsedSeq * Common.fixedDeltaTime * 100f));
		}
		return points.ToString();
	}

	public static StageRankCache Instance() {
		if (_instance == null) {
			_instance = new StageRankCache();
		}
		return _instance;
	}
}

}
