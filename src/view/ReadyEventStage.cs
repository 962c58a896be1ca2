/*
 * Fills the ready screen's event-stage title and explanation and decides whether the stage may
 * start. setup writes the title, then, for an event chapter with a current event-stage notice,
 * returns false if that notice is already confirmed, or else marks confCount pending, asks the
 * server for it and clears readiness. update waits until confCount is non-negative, then writes
 * confirmations, limit and remaining time and keeps the stage ready only while under the limit and
 * before the end time. A non-empty testServerEventStage setting skips all of these checks.
 */
using UnityEngine;

namespace view
{
	public class ReadyEventStage
	{
		private logic.Stage _stage;

		private static GameObject StageTitle = null;
		private static GameObject Start = null;

		private bool _isReadyForEventStage;


		public
		ReadyEventStage( logic.Stage stage )
		{
			_stage = stage;

			string inside = "/Game/Ready/Inside";

			if (StageTitle == null)
			{
				StageTitle = GameObject.Find(inside + "/StageTitle");
			}

			if (Start == null)
			{
				Start = GameObject.Find(inside + "/Start");
			}
		}


		public bool
		setup()
		{
			// Ready by default; only the pending server count below clears it before update runs.
			_isReadyForEventStage = true;

			setupTitle();

			if (!string.IsNullOrEmpty(logic.SettingsForNetwork.testServerEventStage))
			{
				return true;
			}

			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;
			if (!(currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Event) ||
				logic.Notice.CurrentNotice == null ||
				logic.Notice.CurrentNotice.type != (int)logic.Notice.NoticeType.EVENT_STAGE)
			{
				return true;
			}

			long timestamp = logic.Notice.CurrentNotice.timestamp;
			// A notice already stored as confirmed makes setup return false.
			if (logic.PlayerData.getNoticeValue(timestamp, "isConfirmed") == 1)
			{
				return false;
			}

			// -1 marks the count as pending; update draws nothing until confCount becomes
			// non-negative.
			logic.Notice.CurrentNotice.confCount = -1;
			logic.Networks.Instance().getConfirmCount(logic.Notice.CurrentNotice.timestamp);
			_isReadyForEventStage = false;

			return true;
		}


		public void
		update()
		{
			if (!string.IsNullOrEmpty(logic.SettingsForNetwork.testServerEventStage))
			{
				return;
			}

			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;
			if (!(currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Event) ||
				logic.Notice.CurrentNotice == null ||
				logic.Notice.CurrentNotice.type != (int)logic.Notice.NoticeType.EVENT_STAGE)
			{
				return;
			}

			// Not ready until a count is present and the event is still open.
			_isReadyForEventStage = false;

			if (logic.Notice.CurrentNotice.confCount < 0)
			{
				return;
			}

			bool isEnded = false;
			int confCount = logic.Notice.CurrentNotice.confCount;
			int limit = logic.Notice.CurrentNotice.limit;
			if (confCount >= limit)
			{
				isEnded = true;
			}

			// endTimestamp is divided by 1000 before conversion, so it is taken as milliseconds
			// and compared in whole UTC seconds.
			long sec1970 = misc.Helper.GetUtcSecFromUnixTimestamp(logic.Notice.CurrentNotice.endTimestamp / 1000);
			long now1970 = misc.Helper.GetUtcSec();
			long remainedTimeSec = sec1970 - now1970;

			string remainedTextStr;
			// Example: 5400 s left shows the one-hour text, 300 s shows 5 minutes, 45 s shows 45
			// seconds, and a negative value ends the event and shows 0 seconds.
			if (remainedTimeSec >= (60 * 60))
			{
				remainedTextStr = logic.Text.remainedTime_1hour;
			}
			else if (remainedTimeSec >= 60)
			{
				remainedTextStr = string.Format(logic.Text.remainedTime_min, remainedTimeSec / 60);
			}
			else if (remainedTimeSec >= 0)
			{
				remainedTextStr = string.Format(logic.Text.remainedTime_sec, remainedTimeSec);
			}
			else
			{
				isEnded = true;
				remainedTextStr = string.Format(logic.Text.remainedTime_sec, 0);
			}

			UnityEngine.UI.Text uiText = StageTitle.transform.Find("Event/Explain").GetComponent<UnityEngine.UI.Text>();
			string text = string.Format(logic.Text.eventStageExplain,
										confCount.ToString("N0"),
										limit.ToString("N0"),
										remainedTextStr);
			if (isEnded)
			{
				text += "\n\n" + logic.Text.eventStageExplainEnd;
			}
			uiText.text = text;

			// The stage stays startable only while the limit isn't reached and time remains.
			_isReadyForEventStage = !isEnded;

			if (isEnded)
			{
				UnityEngine.UI.Text goUiText = Start.transform.Find("Go/Text").GetComponent<UnityEngine.UI.Text>();
				goUiText.text = logic.Text.over;
			}
		}


		public bool
		isReady()
		{
			return _isReadyForEventStage;
		}


		/// <summary>
		/// Event chapters get their title and a waiting message that update later replaces; normal
		/// chapters get blank texts, and other types leave both texts unchanged.
		/// </summary>
		private void
		setupTitle()
		{
			logic.PortalToGame.Stage currentStage = logic.PortalToGame.CurrentStage;

			UnityEngine.UI.Text titleUiText = StageTitle.transform.Find("Event/Title").GetComponent<UnityEngine.UI.Text>();
			UnityEngine.UI.Text contentsUiText = StageTitle.transform.Find("Event/Explain").GetComponent<UnityEngine.UI.Text>();
			if (currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Event)
			{
				titleUiText.text = currentStage.title;
				contentsUiText.text = logic.Text.waitingForServer;
			}
			else if (currentStage.chapter.gameType == logic.PortalToGame.Chapter.GameType.Normal)
			{
				titleUiText.text = string.Empty;
				contentsUiText.text = string.Empty;
			}
		}
	}
}
