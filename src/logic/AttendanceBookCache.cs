/*
 * Holds the latest attendance-book state taken from a JSON string and maps a cycle and day to a
 * fixed reward. Instance creates the single shared object on its first call. setInfo replaces the
 * state only when the JSON parses and has all four required keys, and then stamps the UTC time of
 * the update.
 */
using LitJson;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

using misc;

namespace logic {
public class AttendanceBookCache {
	public class Info {
		public int cycle;
		public int day;
		public bool reward;
		public int leftDays;
		public bool processed;
	}
	
	public class RewardInfo {
        /// <summary>
        /// Item and count are held in obscured types, filled by implicit conversion from the plain
        /// constructor arguments.
        /// </summary>
        public ObscuredString item;
        public ObscuredInt count;
        
        public RewardInfo(string item, int count) {
            this.item = item;
            this.count = count;
        }
	}
	
	public static AttendanceBookCache _instance = null;
	
	private long _secLastSet = 0;
	/// <summary>
	/// Null until the first successful setInfo, so getInfo can return null.
	/// </summary>
	private Info _info = null;
	
	// [A][B]: A 번째 주기, B (0 : 첫날, 1 : 둘째날, ...)
	private RewardInfo[,] _rewardInfo = new RewardInfo[,] {
		{
			new RewardInfo("coin", 1500), new RewardInfo("coin", 1500), new RewardInfo("boostShield", 2), new RewardInfo("coin", 2000),
			new RewardInfo("boostShield", 4), new RewardInfo("coin",3000), new RewardInfo("diamond", 30), new RewardInfo("diamond", 70)
		},
		{
			new RewardInfo("coin", 1500), new RewardInfo("boostShield", 2), new RewardInfo("coin", 1500), new RewardInfo("boostShield", 4),
			new RewardInfo("coin", 2000), new RewardInfo("coin", 3000), new RewardInfo("diamond", 30), new RewardInfo("diamond", 70)
		},
	};

	private AttendanceBookCache() {
	}
	
    /// <summary>
    /// On a parse exception or any missing key the method returns early and leaves the previous
    /// info and timestamp untouched.
    /// </summary>
    public void setInfo(string json) {
 		JsonData root;
 		try {
 			JsonReader reader = new JsonReader(json);
			root = JsonMapper.ToObject(reader);
 		}
 		catch {
 			root = null;
 		}
        
        if (root == null) {
            return;
        }
        
		if (!root.Keys.Contains("cycle") ||
		    !root.Keys.Contains("day") ||
		    !root.Keys.Contains("reward") ||
		    !root.Keys.Contains("leftDays")) {
			return;
		}
		
		_info = new Info();
		_info.cycle = (int)root["cycle"];
		_info.day = (int)root["day"];

		bool localReward = PlayerData.getAttendNeedReward(_info.cycle, _info.day);
		// The reward flag is true when either the server says so or PlayerData holds a local
		// pending reward for the same cycle and day.
		_info.reward = (bool)root["reward"] || localReward;
		
		_info.leftDays = (int)root["leftDays"];
		
		_info.processed = false;

		_secLastSet = Helper.GetUtcSec();
	}
	
	public Info getInfo() {
		return _info;
	}
	
	public long getLastSetTime() {
		return _secLastSet;
	}
	
	/// <summary>
	/// Cycle 1 maps to row 0, cycle 2 to row 1, and cycle 3 back to row 0; cycles below 1 use row
	/// 0. Day is clamped to 1..7, and day 1 is column 0.
	/// </summary>
	public RewardInfo getRewardInfo(int cycle, int day) {
		cycle = cycle - 1;
		cycle = Mathf.Max(cycle, 0);
		
		day = Mathf.Clamp(day, 1, 7);
		
		// For example, cycle 4 and day 9 give row (4-1)%2 = 1; the day is clamped to 7, which
		// gives column 6.
		return _rewardInfo[cycle % 2, day - 1];
	}
	
	public static AttendanceBookCache Instance() {
        if (_instance == null) {
            _instance = new AttendanceBookCache();
        }
        
		return _instance;
	}
}
	
}
