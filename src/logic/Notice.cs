/*
 * Fetches the latest server notice for the stage-select screen, holds it as a Detail, and turns
 * confirming it into a reward or an event-stage launch. The constructor requests the notice.
 * onGetLatestNotice parses the first JSON entry and either publishes it at once or, for
 * event-stage notices, first fetches the stage bundle so readNoticeMoreForEventStage can fill the
 * stage fields. The screen reads the notice through getDetail and checkExpired, and confirm either
 * grants the reward or loads the bundle for startEventStage. Per-notice flags live in PlayerData,
 * keyed by the notice timestamp.
 */
namespace logic {
	using CodeStage.AntiCheat.ObscuredTypes;
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using LitJson;
	using misc;

	public class Notice {
		/// <summary>
		/// Set only once a detail is complete, so an event-stage notice appears here only after its
		/// stage.json has been read.
		/// </summary>
		static public Notice.Detail CurrentNotice = null;

		public class Detail {
			//全期間
			public long timestamp;
			/// <summary>
			/// Read from the "end" key and divided by 1000 in checkExpired, so it is treated as
			/// milliseconds.
			/// </summary>
			public long endTimestamp;
			public string text;
			public string icon;
			public int duration;
			/// <summary>
			/// NoticeType value as an int; it is range-checked before a Detail is built.
			/// </summary>
			public int type;

			//報酬系タイプ
			public ObscuredString rewardItem;
			public ObscuredInt rewardCount;

			//イベントステージタイプ
			public string date;
			public string eventStageName;
			public int eventStageVersion;
			public string eventStageTargetType;
			public string eventStageTargetName;
			public string eventStageID;
			public string periodText;
			public int limit;
			public int confCount;

			//プレイデータ
			public bool isShown;
			public bool isConfirmed;
		}

		public enum NoticeType {
			NOREWARD = 1,
			REWARD_DIA,
			REWARD_COIN,
			REWARD_BOOST,
			EVENT_STAGE,
		}

		/// <summary>
		/// Owner screen, used for rewards, popups and the event-stage portal.
		/// </summary>
		private SelectStage _selectStage;
		private Detail _detail;
		/// <summary>
		/// Holds an event-stage detail while its bundle downloads, kept apart from _detail so that
		/// getDetail returns null until the stage data is filled in.
		/// </summary>
		private Detail  _detailWaitingForStageInfo;

		public Notice (SelectStage selectStage) {
			_selectStage = selectStage;

			// Clears the static notice so that one from an earlier screen is not shown while the
			// new request is pending.
			CurrentNotice = null;
			Networks.Instance().getLatestNotice(onGetLatestNotice);
			_detail = null;
			_detailWaitingForStageInfo = null;
			selectStage.PortalToGame.unloadEventStage();
		}

		public void onGetLatestNotice(string text) {
			// The response arrives through a callback, so it is dropped if the player has already
			// left stage select.
			if (ManagerScript.This.CurrentScene != ManagerScript.Scene.SELECTSTAGE) {
				return;
			}
			// An empty JSON array means no notice is active, so the parse is skipped.
			if (text == "[]") {
                return;
			}
			try {
				JsonReader jr = new JsonReader(text);
				JsonData data = JsonMapper.ToObject(jr);
				
				if (data == null) {
					return;
				}
				if (data.Count < 1) {
					return;
				}
				// Only the first entry is used. The four keys checked below are required; the rest
				// are optional and keep default values when absent.
				JsonData item = data[0];
				if (!item.Keys.Contains("timestamp")) {
					return;
				}
				if (!item.Keys.Contains("end")) {
					return;
				}
				if (!item.Keys.Contains("type")) {
					return;
				}
				if (!item.Keys.Contains("text")) {
					return;
				}
				// NoticeType has 5 names starting at NOREWARD = 1, so this check rejects 0 and
				// anything above 5.
				int type = (int)item["type"];
				if (type == 0 || type > Enum.GetNames(typeof(NoticeType)).Length) {
					return;
				}

				_detail = new Detail();

				_detail.timestamp = (long)item["timestamp"];
				_detail.endTimestamp = (long)item["end"];
				_detail.type = type;
				_detail.text = (string)item["text"];
				if (item.Keys.Contains("icon")) {
					_detail.icon = (string)item["icon"];
				}
				if (item.Keys.Contains("item")) {
					_detail.rewardItem = (string)item["item"];
				}
				if (item.Keys.Contains("count")) {
					_detail.rewardCount = (int)item["count"];
				}
					
				if (item.Keys.Contains("date")) {
					_detail.date = (string)item["date"];
				}
				if (item.Keys.Contains("periodText")) {
					_detail.periodText = (string)item["periodText"];
				}
				if (item.Keys.Contains("stageName")) {
					_detail.eventStageName = (string)item["stageName"];
				}
				if (item.Keys.Contains("stageVersion")) {
					_detail.eventStageVersion = (int)item["stageVersion"];
				}
				if (item.Keys.Contains("limit")) {
					_detail.limit = (int)item["limit"];
				}
				if (item.Keys.Contains("confCount")) {
					_detail.confCount = (int)item["confCount"];
				}

				if (type == (int)NoticeType.EVENT_STAGE) {
					// With a stage bundle already loaded, the notice is not published: _detail
					// stays set but CurrentNotice stays null.
					if (PortalToGame.CurrentStage != null && PortalToGame.CurrentStage.assetBundle != null) {
						return;
					}

					// Parks the detail and clears _detail; publishing happens in
					// readNoticeMoreForEventStage once the bundle arrives.
					_detailWaitingForStageInfo = _detail;
					_detail = null;
					Networks.Instance().loadAssetBundle(_detailWaitingForStageInfo.eventStageName, _detailWaitingForStageInfo.eventStageVersion, readNoticeMoreForEventStage);
				} else {
					CurrentNotice = _detail;
				}
			} catch (Exception) {
                _detail = null;
            }
		}

		public Detail getDetail () {
			if (_detail == null) {
				return null;
			}

			// The flags are stored as ints, and only a stored 1 counts as true.
			_detail.isShown = PlayerData.getNoticeValue(_detail.timestamp, "isShown") == 1;
			_detail.isConfirmed = PlayerData.getNoticeValue(_detail.timestamp, "isConfirmed") == 1;
			return _detail;
		}

		public bool checkExpired () {
			if (_detail == null) {
				return true;
			}
			// Dividing by 1000 turns the millisecond end into truncated seconds, e.g. 90500
			// becomes 90. Once that time has passed, _detail is dropped so later getDetail calls
			// return null.
			long endData = Helper.GetUtcSecFromUnixTimestamp(_detail.endTimestamp / 1000L);
			long nowData = Helper.GetUtcSec();
			if (nowData > endData) {
				_detail = null;
				return true;
			}
			return false;
		}

		public bool confirm () {
			// An already confirmed notice returns false and grants nothing, so the same timestamp
			// is never paid twice.
			if (PlayerData.getNoticeValue(_detail.timestamp, "isConfirmed") == 1) {
				return false;
			}
			NoticeType type = (NoticeType)_detail.type;
			// Event-stage notices are not marked confirmed here. Only isShown is set, and the
			// stage starts when the bundle callback runs.
			if (type == NoticeType.EVENT_STAGE) {
				// If a stage bundle is already loaded, no new load starts, but true is still
				// returned.
				if (PortalToGame.CurrentStage != null && PortalToGame.CurrentStage.assetBundle != null) {
					return true;
				}
				//開いたらshownを押す
				PlayerData.setNoticeValue(_detail.timestamp, "isShown", 1);
				Networks.Instance().loadAssetBundle(_detail.eventStageName, _detail.eventStageVersion, startEventStage);
				return true;
			}

			// The confirmed flag is saved before the server call and the reward, so a repeat
			// confirm hits the early return above. NOREWARD falls through the switch with no
			// grant.
			PlayerData.setNoticeValue(_detail.timestamp, "isConfirmed", 1);
			Networks.Instance().confirmNotice(_detail.timestamp);
			switch (type) {
			case NoticeType.REWARD_DIA:
				_selectStage.addDiamonds((int)_detail.rewardCount, Platform.AddDiamondsChannel.BYNOTICEREWARD);
				string messageForRewardDia = string.Format(Text.earnResourceDiamond, ((int)_detail.rewardCount).ToString("N0"));
				// 1 picks the diamond icon for RESOURCE_CONFIRM, and the coin case below
				// passes 0.
				_selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, 1, null, messageForRewardDia);
				break;
			case NoticeType.REWARD_COIN:
				SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
				_selectStage.addVillageCoins((int)_detail.rewardCount, Platform.AddCoinsChannel.BYNOTICEREWARD);
				string messageForRewardCoin = string.Format(Text.earnResourceCoin, ((int)_detail.rewardCount).ToString("N0"));
				_selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, 0, null, messageForRewardCoin);
				break;
			case NoticeType.REWARD_BOOST:
				_selectStage.addBoosts((string)_detail.rewardItem, (int)_detail.rewardCount, Platform.AddBoostChannel.BYNOTICEREWARD);
				break;
			}

			return true;
		}

		private void readNoticeMoreForEventStage(string fileName, AssetBundle bundle) {
			// A null bundle means the download failed; the notice stays parked and nothing is
			// published.
			if (bundle == null) {
				return;
			}

			//1.アセットバンドルが正しくDLされないとき(中身がおかしいの)表示されない
			TextAsset assets = bundle.LoadAsset<TextAsset>("Assets/Resources/" + fileName + "/stage.json");

			//読み込みできたらメモリから開放する
			bundle.Unload(false);

			if (assets == null) {
				return;
			}

			//2.画面が遷移している場合は表示しない
			if (ManagerScript.This.CurrentScene != ManagerScript.Scene.SELECTSTAGE) {
				return;
			}

			//3.お知らせデータがおかしい場合は消す
			if (_detailWaitingForStageInfo == null) {
				return;
			}
			// If another notice already occupies _detail, the parked one is not promoted.
			if (_detail != null) {
				return;
			}

			//4.ステージが莫大に古い場合、表示されない
			JsonData jd = level.LevelSerializer.loadJsonFile(assets);
			if (jd == null) {
				return;
			}
			// A stage whose config version differs from Common.levelVersion is not offered.
			if ((string)jd["config"]["version"] != Common.levelVersion) {
				return;
			}

			//stage.jsonからステージの名前を抜き出す
			string name = (string)jd["config"]["title"];

			//5.イベントステージ固有の項目を読み出し
			_detailWaitingForStageInfo.eventStageTargetType = (string)jd["config"]["goal"]["type"];
			_detailWaitingForStageInfo.eventStageTargetName = (string)jd["config"]["goal"]["targetName"];
			_detailWaitingForStageInfo.eventStageID = (string)jd["config"]["name"];

			//6.読み込みが完了した初めて表示する
			_detail = _detailWaitingForStageInfo;
			_detailWaitingForStageInfo = null;
			CurrentNotice = _detail;
		}

		//ここからイベントステージ
		private void startEventStage(string fileName, AssetBundle bundle) {
			// Every exit that does not hand the bundle to goToEventStage unloads it. When
			// goToEventStage returns true, the bundle is left loaded for that call.
			if (bundle == null) {
				return;
			}

			if (ManagerScript.This.CurrentScene != ManagerScript.Scene.SELECTSTAGE) {
				bundle.Unload(false);
				return;
			}

			//Dローダーを実行する前にassetが正常に読み込めるかチェックする
			TextAsset assets = bundle.LoadAsset<TextAsset>("Assets/Resources/" + fileName + "/" + "stage.json");

			// stage.json is checked first, so a bundle without it never reaches goToEventStage.
			if (assets != null) {

				//ステージシーンに遷移する(中でキャラを読み込んでいるのでDローダーを実行できる)
				if (!_selectStage.PortalToGame.goToEventStage(fileName, bundle)) {
					//メモリから開放する
					bundle.Unload(false);
				}

			} else {
				//メモリから開放する
				bundle.Unload(false);
				Debug.Log("Error : no stage");

			}

		}

	}
}
