/*
 * Shows the top entry of a daily ranking on the ready screen: the stage ranking for non-contest
 * chapters and the daily contest ranking for contest chapters. setup resets both version counters
 * to -1 and asks the server for ranks when the cache has none. update re-reads the caches on each
 * call and redraws the first entry's name and score only when the cache version has grown. The
 * Top10 button requests fresh ranks and raises the matching ranking popup.
 */
using UnityEngine;

namespace view
{
	public class ReadyRankNo1
	{
		private logic.Stage _stage;

		private static GameObject DailyStageRank = null;
		private static GameObject Top10Btn = null;
		private static GameObject DailyStageRankNo1 = null;

		/// <summary>
		/// Last cache version drawn; -1 lets the first non-empty cache be drawn.
		/// </summary>
		private int _dailyStageRankNo1Version;
		private int _dailyContestRankNo1Version;

		public
		ReadyRankNo1( logic.Stage stage )
		{
			_stage = stage;

			string inside = "/Game/Ready/Inside";
			if (DailyStageRank == null)
			{
				DailyStageRank = GameObject.Find(inside + "/DailyStageRank");
			}
			if (Top10Btn == null)
			{
				Top10Btn = GameObject.Find(inside + "/DailyStageRank/Top10");
			}
			if (DailyStageRankNo1 == null)
			{
				DailyStageRankNo1 = GameObject.Find(inside + "/DailyStageRank/Item1");
			}
		}
		

		public bool
		setup()
		{
			misc.ViewHelper.setupButton(Top10Btn, showRank);

			_dailyStageRankNo1Version = -1;
			_dailyContestRankNo1Version = -1;
			// Only this setup pass asks the server; the calls from update just read the caches.
			setupDailyStageRankNo1(true);
			setupDailyContestRankNo1(true);

			return true;
		}


		public void
		update()
		{
			setupDailyStageRankNo1();
			setupDailyContestRankNo1();
		}


		private void
		setupDailyStageRankNo1( bool needToGetRanks = false )
		{
			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;
			if (currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Contest)
			{
				return;
			}

			if (_stage.Game.IsTutorial || // 튜토리얼 ?
				logic.PlayerData.getSettings("stopDSR") == 1) // 사용자가 껐는지 ?
			{
				DailyStageRank.SetActive(false);
				return;
			}

			if (DailyStageRankNo1 == null)
			{
				return;
			}

			string stageID = currentStage.chapter.id + currentStage.id;
			// showRank builds the same key for its request and popup.
			logic.StageRankCache.Items items = logic.StageRankCache.Instance().getStageRanks(stageID);
			// A missing or empty cache hides the whole panel; entry 0 is shown as rank one.
			bool isShownDaily = (items != null) && (items.items.Count > 0);
			DailyStageRank.SetActive(isShownDaily);

			if (!isShownDaily)
			{
				if (needToGetRanks)
				{
					logic.Networks.Instance().getDailyRank(stageID);
				}
				return;
			}

			// Redraws only when the cache holds a newer version than the one last drawn, so an
			// unchanged cache costs no UI work.
			if (items.version <= _dailyStageRankNo1Version)
			{
				return;
			}

			_dailyStageRankNo1Version = items.version;

			GameObject obj = DailyStageRankNo1;
			logic.StageRankCache.Item item = items.items[0];
			
			obj.SetActive(true);

			UnityEngine.UI.Text uiName = obj.transform.Find("Name").GetComponent<UnityEngine.UI.Text>();
			UnityEngine.UI.Text uiScore = obj.transform.Find("Score").GetComponent<UnityEngine.UI.Text>();

			uiName.text = item.name;
			uiScore.text = item.score;
		}


		private void
		setupDailyContestRankNo1( bool needToGetRanks = false )
		{
			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;
			if (currentStage.chapter.gameType != logic.PortalToGame.Chapter.GameType.Contest)
			{
				return;
			}

			if (DailyStageRankNo1 == null)
			{
				return;
			}

			string gradeTS = logic.PlayerData.getDailyContest("gradeTS");
			// The literal text "(null)" stands for no stored gradeTS, so the panel is hidden and
			// the server isn't asked.
			if (gradeTS == "(null)")
			{
				DailyStageRank.SetActive(false);
				return;
			}

			logic.DailyContestCache.RankItems items = logic.DailyContestCache.Instance().getContestRanks(gradeTS);
			bool isShownDaily = (items != null) && (items.items.Count > 0);
			DailyStageRank.SetActive(isShownDaily);

			if (!isShownDaily)
			{
				if (needToGetRanks)
				{
					logic.Networks.Instance().DCGetRank(gradeTS);
				}
				return;
			}

			if (items.version <= _dailyContestRankNo1Version)
			{
				return;
			}

			_dailyContestRankNo1Version = items.version;

			GameObject obj = DailyStageRankNo1;
			logic.DailyContestCache.RankItem item = items.items[0];
			
			obj.SetActive(true);

			UnityEngine.UI.Text uiName = obj.transform.Find("Name").GetComponent<UnityEngine.UI.Text>();
			UnityEngine.UI.Text uiScore = obj.transform.Find("Score").GetComponent<UnityEngine.UI.Text>();

			uiName.text = item.name;
			uiScore.text = item.score;
		}


		/// <summary>
		/// Requests fresh ranks and opens the popup right away with the cache key; in a contest
		/// chapter nothing happens when gradeTS is "(null)".
		/// </summary>
		private void
		showRank()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);

			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;
			string stageID = currentStage.chapter.id + currentStage.id;

			if (currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Contest)
			{
				string gradeTS = logic.PlayerData.getDailyContest("gradeTS");
				if (gradeTS != "(null)")
				{
					logic.Networks.Instance().DCGetRank(gradeTS);
					_stage.PopupController.callIncidentFuncs(
						logic.Platform.PopupIncident.DAILYCONTESTRANK,
						0,
						null,
						gradeTS);
				}
			}
			else
			{
				logic.Networks.Instance().getDailyRank(stageID);
				_stage.PopupController.callIncidentFuncs(
						logic.Platform.PopupIncident.DAILYSTAGERANK,
						0,
						null,
						stageID);
			}
		}
	}
}
