/*
 * Runs the panel shown before a stage run starts. When the stage controller enters MIDREADY,
 * showReady fills the panel and registers the Android back handler, and viewUpdate then steps a
 * small state machine: it waits a quarter second, plays a sound, opens the animator, and refreshes
 * every 0.25 s. For Normal and Event chapters, setup shows either the start button and stage info
 * or a heart refill offer, picks the title variant, and then hands off to the event, contest and
 * rank helpers. If the event or contest helper refuses, the game exits. _isActiveNow keeps the
 * UIController use and release calls paired across setup, go, exit and releaseGameObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using logic;
using misc;
using Text = UnityEngine.UI.Text;

namespace view
{
	public class Ready
	{
		/// <summary>
		/// Scene objects are cached in statics shared by all instances and are looked up only while
		/// null. Unity's overloaded null check makes destroyed objects compare as null, so a new
		/// scene gets them looked up again.
		/// </summary>
		private static GameObject Inside = null;
		private static GameObject StageInfo;
		private static GameObject StageTitle;
		private static GameObject StageInfoRecordOn;
		private static GameObject StageInfoRecordOff;
		private static GameObject Start;
		private static GameObject Refill;
		private static GameObject ReplayShareBtn;
		private static GameObject TitleNormal;
		private static GameObject TitleEvent;
		private static GameObject TitleContest;

		private Stage _stage;
		private Animator _animator;

		/// <summary>
		/// True while this panel holds a UIController.use(). Every path that clears it calls
		/// release first, so repeated setup calls never stack extra uses.
		/// </summary>
		private bool _isActiveNow = false;

		private ReadyEventStage _eventStage;
		private ReadyContestStage _contestStage;
		private ReadyRankNo1 _rankNo1;

		/// <summary>
		/// 0 means waiting for MIDREADY, 1 is the initial delay, 2 opens the animator, 3 is shown
		/// with periodic refresh, and 10 means the run has started.
		/// </summary>
		private int _state;
		private int _stateCount;
		private float _stateSec;

		/// <summary>
		/// Set by setupNormalAndEvent. _disabledGoText is non-null only while the refill countdown
		/// label is on screen, and viewUpdate uses it to decide whether to tick that countdown.
		/// </summary>
		private bool _needRefill;
		private Text _disabledGoText;

		public Ready (Stage stage)
		{
			// Statics must be resolved before showReady or setup can touch them.
			loadGameObjects ();
			_stage = stage;
			_animator = GameObject.Find ("/Game/Ready").GetComponent<Animator> ();
			// The panel stays idle (state 0) until the stage transits to MIDREADY and this
			// callback fires.
			_stage.StateController.pushFuncTransit (typeof(Stage.State), Stage.State.MIDREADY, showReady);
			_state = 0;
			_eventStage = new ReadyEventStage (stage);
			// The contest helper receives this instance so it can call go and exit.
			_contestStage = new ReadyContestStage (stage, this);
			_rankNo1 = new ReadyRankNo1 (stage);
		}

		/// <summary>
		/// forceFinish cuts the animation short; viewUpdate resets that trigger in state 2 so a
		/// later show is not cancelled by it.
		/// </summary>
		public void releaseGameObjects ()
		{
			if (_isActiveNow) {
				UIController.Instance ().release ();	
			}
			_isActiveNow = false;
			_animator.SetBool ("show", false);
			_animator.SetTrigger ("forceFinish");
		}
		/// <summary>
		/// StageTitle must be found before the three title children, because they are looked up
		/// under its transform.
		/// </summary>
		private static void loadGameObjects ()
		{
			string insideName = "/Game/Ready/Inside";
			if (Inside == null) {
				Inside = GameObject.Find (insideName);
			}
			if (StageInfo == null) {
				StageInfo = GameObject.Find (insideName + "/StageInfo");
			}
			if (StageTitle == null) {
				StageTitle = GameObject.Find (insideName + "/StageTitle");
			}
			if(TitleNormal == null)
			{
				TitleNormal = StageTitle.transform.Find("Normal").gameObject;
			}
			if(TitleEvent == null)
			{
				TitleEvent = StageTitle.transform.Find("Event").gameObject;
			}
			if(TitleContest == null)
			{
				TitleContest = StageTitle.transform.Find("Contest").gameObject;
			}

			if (StageInfoRecordOn == null) {
				StageInfoRecordOn = GameObject.Find (insideName + "/RecordPlay/On");
			}
			if (StageInfoRecordOff == null) {
				StageInfoRecordOff = GameObject.Find (insideName + "/RecordPlay/Off");
			}
			if (Start == null) {
				Start = GameObject.Find (insideName + "/Start");
			}
			if (Refill == null) {
				Refill = GameObject.Find (insideName + "/Refill");
			}
			if (ReplayShareBtn == null) {
				ReplayShareBtn = GameObject.Find (insideName + "/ReplayShareBtn");
			}
		}

		/// <summary>
		/// setup runs before the state changes, so the panel contents are ready when viewUpdate
		/// later opens the animator.
		/// </summary>
		private void showReady ()
		{
			setup ();
			_stage.InputManager.pushAndroidBackFunc (back);
			_state = 1;
			_stateSec = 0;
			showOtherHeroReadyChat ();
		}

		/// <summary>
		/// Each state step takes effect on the following call, except that the call moving from 2
		/// to 3 also counts its dt toward the first tick.
		/// </summary>
		public void viewUpdate (float dt)
		{
			if (_animator == null) {
				return;
			}

			// No work before MIDREADY or after go.
			if (_state == 0 || _state == 10) {
				return;
			} else if (_state == 1) {
				_stateSec += dt;
				if (_stateSec < 0.25f) {
					return;
				}
				SoundManager.Instance ().play (SoundManager.Instance ().soundUIReady);
				_state = 2;
			} else if (_state == 2) {
				_animator.ResetTrigger ("forceFinish");
				_animator.SetBool ("show", true);
				_state = 3;
				_stateSec = 0;
			}
			// This is a separate if rather than part of the else-if chain, so the frame that
			// enters state 3 starts accumulating time at once.
			if (_state == 3) {
				_stateSec += dt;
				if (_stateSec < 0.25f) {
					return;
				}
				// Subtracting the period instead of zeroing keeps the cadence steady: 0.30 s
				// leaves 0.05 s carried. A frame longer than 0.5 s still yields only one tick.
				_stateSec -= 0.25f;

				_eventStage.update ();
				_contestStage.update ();
				_rankNo1.update ();
				// While the refill offer is up, this either counts down or rebuilds. A finished
				// wait re-runs setup, which then grants the hearts; hearts that arrive without a
				// running wait also trigger a rebuild.
				if (_needRefill && _disabledGoText != null) {
					bool refillingNow = 1 == PlayerData.getPlayHeartsRefillingNow ();
					if (refillingNow) {
						long utcSec = Helper.GetUtcSec ();
						long refillingEndUtcSec = PlayerData.getPlayHeartsRefillStartTime () + Common.secTimeForRefillPlayHearts;
						// With a start of 1000 and a wait of 600 s, the end is 1600, so at 1450
						// the label shows 150.
						long refillRemainedToEndSec = refillingEndUtcSec - utcSec;
						if (utcSec >= refillingEndUtcSec) {
							setup ();
						} else {
							_disabledGoText.text = string.Format (logic.Text.disabledGo, refillRemainedToEndSec, Common.RefillPlayHeartsByWaiting);
						}
					} else {
						if (!checkNeedRefill ()) {
							setup ();
						}
					}
				}
			}
		}

		/// <summary>
		/// Called on show and again whenever hearts change, so every listener is cleared before it
		/// is added, to avoid duplicate handlers.
		/// </summary>
		private void setup ()
		{
			if (!_isActiveNow) {
				UIController.Instance ().use ();
			}
			_isActiveNow = true;
			ReplayShareBtn.SetActive (EveryplayManager.hasRecorded ());
			ViewHelper.setupButton (ReplayShareBtn, () => {
				EveryplayManager.showShare ();
			});
			ViewHelper.setupButton (StageInfoRecordOn, () => {
				onRecordOnOff (false);	
			});
			ViewHelper.setupButton (StageInfoRecordOff, () => {
				onRecordOnOff (true);
			});
			setupRecordBtn ();
			
			var back = Inside.transform.Find ("BackBtn").GetComponent<Button> ();
			back.onClick.RemoveAllListeners ();
			back.onClick.AddListener (() => {
				this.back ();
			});

			setupNormalAndEvent ();

			setupTitle ();

			// The event helper goes first, and the contest helper is not set up if it fails. A
			// false from either one leaves the stage.
			if (!_eventStage.setup ()) {
				exit ();
				return;
			}
			if (!_contestStage.setup ()) {
				exit ();
				return;
			}
			_rankNo1.setup ();
		}
		/// <summary>
		/// For chapter types other than Normal and Event, the start, info and refill widgets are
		/// hidden and the rest is skipped.
		/// </summary>
		private void setupNormalAndEvent ()
		{
			var stage = PortalToGame.CurrentStage;
			if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Normal 
			   && stage.chapter.gameType != PortalToGame.Chapter.GameType.Event) {
				Start.SetActive (false);
				StageInfo.SetActive (false);
				Refill.SetActive (false);
				return;
			}
			var goal = _stage.Game.Goal.getGoal ();
			int timeLimitMS = _stage.Game.timeLimitMS;
			bool isTimeGoal = "time" == goal.type;
			int playHearts = PlayerData.getPlayHeartsCount ();
			// Hearts count as infinite if either the player flag is 1 or the settings switch is
			// on.
			bool infinitePlayHearts = 1 == PlayerData.getInfinitePlayHearts () || Settings.infiniteRefillHearts;

			_needRefill = checkNeedRefill ();

			Start.SetActive (true);
			Refill.SetActive (_needRefill);
			StageInfo.SetActive (true);

			var stageInfoBack = StageInfo.transform.Find ("Back").GetComponent<Image> ();
			var stageInfoTopBack = StageInfo.transform.Find ("Top").GetComponent<Image> ();
			// Exactly one of the two info backgrounds is enabled, depending on whether the refill
			// offer is shown.
			stageInfoBack.enabled = !_needRefill;
			stageInfoTopBack.enabled = _needRefill;

			var go = Start.transform.Find ("Go").GetComponent<Button> ();
			go.onClick.RemoveAllListeners ();
			go.onClick.AddListener (() => {
				this.go ();
			});
			var playHeartCountText = Start.transform.Find ("HeartCountText").GetComponent<Text> ();
			var goText = Start.transform.Find ("Go/Text").GetComponent<Text> ();
			playHeartCountText.text = infinitePlayHearts ? string.Empty : string.Format (logic.Text.remainedHeart, playHearts);
			goText.text = logic.Text.go;
			// While a refill is needed, the Go button is greyed and cannot be pressed, so a run
			// cannot start without a heart.
			playHeartCountText.color = goText.color = _needRefill ? Color.gray : Color.white;
			go.interactable = !_needRefill;
			
			var prevDistText = StageInfo.transform.Find ("PrevDist").GetComponent<Text> ();
			int prevDist;
			// A fresh game takes the distance stored on the stage, while a restarted game reads
			// the value saved under "PrevDist".
			if (!_stage.Game.IsRestartedGame) {
				prevDist = stage.dist;
			} else {
				prevDist = PlayerData.getStageValue (stage.chapter.id, stage.id, "PrevDist");
			}
			// The result is floored, so if Game.maxDistValue were 1000, a distance of 456 would
			// show "45%".
			int prevPercent = Mathf.FloorToInt (100.0f * prevDist / Game.maxDistValue);
			prevDistText.text = prevPercent.ToString () + "%";

			var descText = StageInfo.transform.Find ("Desc").GetComponent<Text> ();

			// A missing hero maps to HeroType.NONE. If that index holds an empty name, the generic
			// opponent text is used.
			var otherHero = _stage.OtherHeroManager.getHero (goal.type);
			BaseHero.HeroType heroType = BaseHero.HeroType.NONE;
			if (otherHero != null) {
				heroType = otherHero.heroType;
			}
			string heroName = logic.Text.heroNames [(int)heroType];
			if (heroName == string.Empty) {
				heroName = logic.Text.opponent;
			}
			switch (goal.type) {
			case "time":
				descText.text = string.Format (logic.Text.stageInfo_time, heroName);
				break;
			case "item":	
				string itemString;
				// Unknown target names fall back to the "default" entry, so that key must exist.
				if (!logic.Text.itemNames.TryGetValue (goal.targetName, out itemString)) {
					itemString = logic.Text.itemNames ["default"];	
				}
				descText.text = string.Format (logic.Text.stageInfo_item, heroName, itemString);
				break;
			case "monster":
				if (!logic.Text.monsterNames.TryGetValue (goal.targetName, out itemString)) {
					itemString = logic.Text.monsterNames ["default"];
				}
				descText.text = string.Format (logic.Text.stageInfo_monster, heroName, itemString);
				break;
			case "coin":
				// Coin goals must carry at least three conditions, because the count comes from
				// index 2.
				descText.text = string.Format (logic.Text.stageInfo_coin, goal.conditions [2].count);
				break;
			}

			
			// The wait timer is persisted in PlayerData, so reopening the panel resumes the same
			// countdown instead of restarting it.
			if (_needRefill) {
				logic.AdNetworks.Instance().resetAdShowing();
				long utcSec = Helper.GetUtcSec ();
				long refillingEndUtcSec = PlayerData.getPlayHeartsRefillStartTime () + Common.secTimeForRefillPlayHearts;

				bool refillingNow = 1 == PlayerData.getPlayHeartsRefillingNow ();
				if (refillingNow) {
					// The wait has finished, so the flag is cleared, the shop grants the hearts,
					// and setup is called again. The return stops this outdated pass from
					// overwriting the rebuilt panel.
					if (utcSec >= refillingEndUtcSec) {
						PlayerData.setPlayHeartsRefillingNow (0);
						_stage.Shop.refillPlayHeartsByWaiting ();
						setup ();
						return;
					}
				} else {
					// The first time a refill is needed, the wait starts now, and the end time is
					// recomputed from the stored start.
					PlayerData.setPlayHeartsRefillingNow (1);
					PlayerData.setPlayHeartsRefillStartTime (utcSec);
					refillingEndUtcSec = PlayerData.getPlayHeartsRefillStartTime () + Common.secTimeForRefillPlayHearts;
				}
				_disabledGoText = Refill.transform.Find ("DisabledGo/Text").GetComponent<Text> ();
				long refillRemainedToEndSec = refillingEndUtcSec - utcSec;
				_disabledGoText.text = string.Format (logic.Text.disabledGo, refillRemainedToEndSec, Common.RefillPlayHeartsByWaiting);

				var buyRefillPlayHearts = Refill.transform.Find ("Buy").GetComponent<Button> ();
				buyRefillPlayHearts.onClick.RemoveAllListeners ();
				buyRefillPlayHearts.onClick.AddListener (() => {
					this.buyRefillPlayHearts();
				});
				var freeHeart = Refill.transform.Find ("FreeHeart").GetComponent<Button> ();
				freeHeart.onClick.RemoveAllListeners ();
				freeHeart.onClick.AddListener (() => {
					requestFreeHearts ();	
				});
				var buyRefillPlayHeartsText = Refill.transform.Find ("Buy/Text").GetComponent<Text> ();
				buyRefillPlayHeartsText.text = string.Format (logic.Text.btnRefillPlayHeartsByDias, Common.RefillPlayHeartsByDias);
				var diaPrice = Refill.transform.Find ("Buy/Diamonds/Cnt").GetComponent<Text> ();
				diaPrice.text = Common.DiaCostForRefillPlayHearts.ToString ();
				var freeHeartText = Refill.transform.Find ("FreeHeart/Text").GetComponent<Text> ();
				freeHeartText.text = string.Format (logic.Text.btnRefillPlayHeartsByAd, Common.RefillPlayHeartsByAd);
				var refillingPlayHeartsText = Refill.transform.Find ("Info/Text/HeartCountText").GetComponent<Text> ();
				refillingPlayHeartsText.text = string.Format (logic.Text.refillingPlayHearts, Common.RefillPlayHeartsByWaiting);

				// Stage description and previous distance are blanked while the refill offer
				// occupies the panel.
				descText.text = string.Empty;
				prevDistText.text = string.Empty;
			} else {
				_disabledGoText = null;
			}
		}
		/// <summary>
		/// Any chapter type other than Event and Contest uses the Normal title. Hard stages show
		/// only the danger marker, with the world and stage names blank.
		/// </summary>
		private void setupTitle ()
		{
			var stage = PortalToGame.CurrentStage;
			if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event) {
				TitleNormal.SetActive (false);
				TitleEvent.SetActive (true);
				TitleContest.SetActive (false);
			} else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest) {
				TitleNormal.SetActive (false);
				TitleEvent.SetActive (false);
				TitleContest.SetActive (true);
			} else {
				TitleNormal.SetActive (true);
				TitleEvent.SetActive (false);
				TitleContest.SetActive (false);

				var stageText = StageTitle.transform.Find ("Normal/Stage").GetComponent<Text> ();
				var worldText = StageTitle.transform.Find ("Normal/World").GetComponent<Text> ();
				var danger = StageTitle.transform.Find ("Normal/Danger").gameObject;
				TitleNormal.SetActive (true);
				if (stage.isHard) {
					danger.SetActive (true);
					worldText.text = string.Empty;
					stageText.text = string.Empty;
				} else {
					danger.SetActive (false);
					worldText.text = stage.chapter.title;
					stageText.text = stage.title;
				}
			}
		}

		/// <summary>
		/// Does nothing until both helpers report ready. Otherwise it releases the UI, undoes the
		/// back handler pushed in showReady, hides the panel, and starts the run by spending a
		/// heart; state 10 then idles viewUpdate.
		/// </summary>
		public void go ()
		{
			if (!_eventStage.isReady ()) {
				return;
			}
			if (!_contestStage.isReady ()) {
				return;
			}
			if (_isActiveNow) {
				UIController.Instance ().release ();
			}
			_isActiveNow = false;
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			SoundManager.Instance ().play (SoundManager.Instance ().soundUIStart);
			_stage.InputManager.popAndroidBackFunc ();
			_animator.SetBool ("show", false);
			_stage.Game.startRunAfterConsumingOneHeart ();
			SoundManager.Instance ().play (SoundManager.Instance ().soundStart);
			offOtherHeroReadyChat ();
			_state = 10;
		}

		/// <summary>
		/// Pops the back handler pushed in showReady before leaving, keeping the push and pop
		/// balanced.
		/// </summary>
		private void back ()
		{
			_stage.InputManager.popAndroidBackFunc ();
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			exit ();
		}
		/// <summary>
		/// Public so the contest helper can leave once the contest is over.
		/// </summary>
		public void exit ()
		{
			if (_isActiveNow) {
				UIController.Instance ().release ();
			}
			_isActiveNow = false;
			ManagerScript.This.exitGame ();
		}

		/// <summary>
		/// Becomes a no-op once hearts are available, and rebuilds the panel only if the purchase
		/// succeeds.
		/// </summary>
		private void buyRefillPlayHearts ()
		{
			if (!checkNeedRefill ()) {
				return;
			}
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			SoundManager.Instance ().play (SoundManager.Instance ().soundBuyDiamond);
			if (_stage.Shop.buyRefillPlayHearts ()) {
				setup ();
			}
		}
		/// <summary>
		/// Unlike the diamond purchase, this does not call setup itself.
		/// </summary>
		private void requestFreeHearts ()
		{
			if (!checkNeedRefill ()) {
				return;
			}
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			_stage.Shop.buyFreePlayHearts ();
		}

		/// <summary>
		/// True only when hearts are not infinite and the count is zero or below.
		/// </summary>
		private bool checkNeedRefill ()
		{
			int playHearts = PlayerData.getPlayHeartsCount ();
			bool infinitePlayHearts = 1 == PlayerData.getInfinitePlayHearts () || Settings.infiniteRefillHearts;
			return !infinitePlayHearts && !(playHearts > 0);
		}

		private void setupRecordBtn ()
		{
			// A stored value of 1 means recording is on, and exactly one of the On and Off buttons
			// is visible.
			var recordState = PlayerData.getOptionRecord () == 1;
			StageInfoRecordOn.SetActive (recordState);
			StageInfoRecordOff.SetActive (!recordState);
		}

		/// <summary>
		/// The On button passes false and the Off button passes true, so a tap always flips the
		/// stored option.
		/// </summary>
		private void onRecordOnOff (bool value)
		{
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			PlayerData.setOptionRecord (value ? 1 : 0);
			AnalyticsManager.newDesignEventOptionRecord (value);
			setupRecordBtn ();
		}

		/// <summary>
		/// The hero here is looked up by the stage type, whereas the description in
		/// setupNormalAndEvent uses the goal type.
		/// </summary>
		private void showOtherHeroReadyChat ()
		{
			var stage = PortalToGame.CurrentStage;
			var obj = _stage.OtherHeroManager.getHero (stage.type);
			if (obj != null) {
				obj.showReadyChat ();
			}
		}
		private void offOtherHeroReadyChat ()
		{
			var stage = PortalToGame.CurrentStage;
			var obj = _stage.OtherHeroManager.getHero (stage.type);
			if (obj != null) {
				obj.offChat ();
			}
		}
	}
}
