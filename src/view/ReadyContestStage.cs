/*
 * Handles the contest-chapter part of the ready panel on behalf of Ready. Ready calls setup on
 * every rebuild, update every quarter second, and isReady before go. setup fills in the league
 * title, rank and reward, then shows either the start button with blue-heart icons or a refill
 * offer priced in diamonds and coins. It returns false when there is no contest grade or no time
 * left, which makes Ready exit. update refreshes the countdown and calls Ready.exit once the
 * contest ends.
 */
using UnityEngine;
using UnityEngine.UI;
using misc;
using logic;
using UnityEngine.Advertisements;
using Text = UnityEngine.UI.Text;

namespace view
{
	public class ReadyContestStage
	{
		/// <summary>
		/// Cached statics shared by all instances, looked up only while null.
		/// </summary>
		private static GameObject ContestInfo;
		private static GameObject Start;
		private static GameObject Refill;
		private static GameObject StageTitle = null;
		private static Text Title;
		private static Text Time;

		private Ready _ready;
		private Stage _stage;
		/// <summary>
		/// Gates Ready.go. It stays true for non-contest chapters, but for contests it is false
		/// after setup until update confirms the contest is still running.
		/// </summary>
		private bool _isReadyForContestStage;

		private bool _needRefill;

		public ReadyContestStage (Stage stage, Ready ready)
		{
			_stage = stage;
			_ready = ready;

			string insideName = "/Game/Ready/Inside";
			if (StageTitle == null) {
				StageTitle = GameObject.Find (insideName + "/StageTitle");
			}
			if (Title == null) {
				Title = StageTitle.transform.Find ("Contest/Title").GetComponent<Text> ();
			}
			if (Time == null) {
				Time = StageTitle.transform.Find ("Contest/TimeLeft/Time").GetComponent<Text> ();
			}

			if (ContestInfo == null) {
				ContestInfo = GameObject.Find (insideName + "/ContestInfo");
			}
			if (Start == null) {
				Start = ContestInfo.transform.Find ("Start").gameObject;
			}
			if (Refill == null) {
				Refill = ContestInfo.transform.Find ("Refill").gameObject;
			}
			// Buttons are wired in the constructor, not in setup, so repeated setup calls do not
			// rewire them.
			ViewHelper.setupButton (Start.transform.Find ("Go").gameObject, startStage);
			ViewHelper.setupButton (Refill.transform.Find ("Buy").gameObject, buyByDiamond);
			ViewHelper.setupButton (Refill.transform.Find ("BuyByCoin").gameObject, buyByCoin);
		}

		public bool setup ()
		{
			// Starts as true so a non-contest chapter returns early without blocking go.
			_isReadyForContestStage = true;

			setupTitle ();
			setupContestInfo ();

			var currentStage = PortalToGame.CurrentStage;
			if (currentStage.chapter.gameType != PortalToGame.Chapter.GameType.Contest) {
				ContestInfo.SetActive (false);
				return true;
			}
			ContestInfo.SetActive (true);

			_needRefill = checkNeedRefill ();
			Start.SetActive (!_needRefill);
			Refill.SetActive (_needRefill);
			if (_needRefill) {
				setupRefill ();	
			} else {
				setupStart ();
			}

			// The string "(null)" marks that no contest grade is stored. Together with an expired
			// timer, it makes Ready leave the stage.
			if (PlayerData.getDailyContest ("gradeTS") == "(null)" || DailyContestCache.Instance ().secLeft () <= 0) {
				return false;
			}

			PlayerData.setDailyContestInt ("reserveToShow", 1);
			// Cleared here and set again by the first update that sees time left.
			_isReadyForContestStage = false;

			return true;
		}

		public void update ()
		{
			var currentStage = PortalToGame.CurrentStage;
			if (currentStage.chapter.gameType != PortalToGame.Chapter.GameType.Contest) {
				return;
			}
			_isReadyForContestStage = false;

			string timeStr;
			long secondsLeft = DailyContestCache.Instance ().secLeft ();
			// e.g. 125 seconds show "02:05".
			int iSecondsLeft = ((int)secondsLeft);
			// The long is cast to int for formatting, and anything under one second shows the end
			// text instead.
			if (secondsLeft >= 1) {
				timeStr = string.Format ("{0:D2}:{1:D2}", iSecondsLeft / 60, iSecondsLeft % 60);	
			} else {
				timeStr = logic.Text.dailyContestEnd;
			}
			Time.text = timeStr;

			bool end = false;
			// Same end test as in setup and startStage. Once it holds, every tick calls exit.
			if (PlayerData.getDailyContest ("gradeTS") == "(null)" || secondsLeft <= 0) {
				end = true;
			}
			_isReadyForContestStage = !end;

			if (end) {
				_ready.exit ();
			}
		}

		public bool isReady ()
		{
			return _isReadyForContestStage;
		}

		private void setupTitle ()
		{
			var c = DailyContestCache.Instance ().getContest ();
			var stage = PortalToGame.CurrentStage;
			// Event chapters match neither branch, so the contest title texts are left as they
			// are.
			if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest && c != null) {
				Title.text = string.Format (logic.Text.dailyContestTitle, c.month, c.day);
				Time.text = "...";
			} else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal) {
				Title.text = string.Empty;
				Time.text = string.Empty;
			}
		}

		private void setupContestInfo ()
		{
			var c = PlayerData.getDailyContest ("gradeTS");
			// With no grade stored, the contest info widgets keep their previous content.
			if (c == "(null)") {
				return;
			}

			var myPoint = ContestInfo.transform.Find ("MyPoint");
			var myPointImage = myPoint.GetComponent<Image> ();
			var percentText = myPoint.Find ("Percent").GetComponent<Text> ();
			var ordinalText = myPoint.Find ("Ordinal").GetComponent<Text> ();
			var face = myPoint.Find ("Face").GetComponent<Image> ();

			var title = ContestInfo.transform.Find ("Title").GetComponent<Text> ();
			var target = ContestInfo.transform.Find ("Objective").GetComponent<Text> ();
			var rewardItem = ContestInfo.transform.Find ("RewardItem").GetComponent<Image> ();
			var reward = ContestInfo.transform.Find ("RewardCount").GetComponent<Text> ();

			// Rank 0 hides the marker. Ranks below 1000 show the ordinal format, so 500 shows as
			// rank 500. From 1000 up, the percent is rank/1000 clamped to 1..99, so 15000 shows
			// 15.
			int rank = PlayerData.getDailyContestEachValue (c, "myRank");
			int count = PlayerData.getDailyContestEachValue (c, "totalCount");
			if (rank == 0) {
				myPointImage.enabled = false;
				percentText.text = null;
				ordinalText.text = null;
			} else if (rank < 1000) {
				myPointImage.enabled = true;
				percentText.text = null;
				ordinalText.text = string.Format (logic.Text.dailyContestOrdinalRank, rank);
			} else {
				myPointImage.enabled = true;
				int percent = rank / 1000;
				percent = Mathf.Clamp (percent, 1, 99);
				percentText.text = string.Format (logic.Text.dailyContestPercentRank, percent);
				ordinalText.text = null;
			}
			BaseHero.HeroType hero = (BaseHero.HeroType)PlayerData.getHero ();
			string heroName = "face_" + Helper.GetHeroName (hero);
			face.sprite = SpritesPool.loadSprite ("interfacedata/" + heroName);

			// The first four characters of the grade string select the league, so the string must
			// be at least four long. Anything other than Gr02 or Gr03 is shown as Gr01.
			var league = c.Substring (0, 4);
			string titleStr;
			Sprite rewardItemSprite;
			string rewardStr;
			if (league == "Gr02") {
				titleStr = logic.Text.dailyContestLeagues [league] + logic.Text.dailyContestLeague;
				rewardItemSprite = SpritesPool.loadSprite ("interfacedata/ticketGr03");
				rewardStr = "x1";
			} else if (league == "Gr03") {
				titleStr = logic.Text.dailyContestLeagues [league] + logic.Text.dailyContestLeague;
				rewardItemSprite = SpritesPool.loadSprite ("interfacedata/rewardTrophyCoin");
				rewardStr = "x?";
			} else {
				titleStr = logic.Text.dailyContestLeagues ["Gr01"] + logic.Text.dailyContestLeague;
				rewardItemSprite = SpritesPool.loadSprite ("interfacedata/ticketGr02");
				rewardStr = "x1";
			}

			title.text = titleStr;
			rewardItem.sprite = rewardItemSprite;
			reward.text = rewardStr;
			// Resizes the reward image to the newly assigned sprite.
			rewardItem.SetNativeSize ();
		}

		private void setupStart ()
		{
			var blueCount = PlayerData.getBlueHeart ("Count");
			var blueHearts = Start.transform.Find ("BlueHearts").transform;
			// The icons are children named "1" to "3". A count of 2 shows the first two, and any
			// count above 3 shows all three.
			for (int i = 0, cnt = 3; i < cnt; ++i) {
				GameObject heart = blueHearts.Find ((i + 1).ToString ()).gameObject;
				heart.SetActive (i < blueCount);
			}
		}

		private void setupRefill ()
		{
			var buyRefillPlayHeartsPriceDia = Refill.transform.Find ("Buy/Diamonds/Cnt").GetComponent<Text> ();
			var buyRefillPlayHeartsPriceCoin = Refill.transform.Find ("BuyByCoin/Coins/Cnt").GetComponent<Text> ();
			// N0 adds group separators and no decimals, so 1500 becomes "1,500" under an English
			// culture.
			buyRefillPlayHeartsPriceDia.text = PlayerData.getBlueHeart ("DiaCost").ToString ("N0");
			buyRefillPlayHeartsPriceCoin.text = PlayerData.getBlueHeart ("CoinCost").ToString ("N0");	
		}

		bool checkNeedRefill ()
		{
			int blueCount = PlayerData.getBlueHeart ("Count");
			return blueCount <= 0;
		}

		/// <summary>
		/// Checks the contest again here so a contest that has just ended exits instead of
		/// starting. Ready.go then also requires isReady.
		/// </summary>
		private void startStage ()
		{
			if (checkNeedRefill ()) {
				return;
			}
			long secondsLeft = DailyContestCache.Instance ().secLeft ();
			if (PlayerData.getDailyContest ("gradeTS") == "(null)" || secondsLeft <= 0) {
				_ready.exit ();
				return;
			}
			_ready.go ();
		}

		private void buyByDiamond ()
		{
			// Buying is ignored once blue hearts are available, and the panel is rebuilt only
			// after a successful purchase.
			if (!checkNeedRefill ()) {
				return;
			}
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			SoundManager.Instance ().play (SoundManager.Instance ().soundBuyDiamond);
			if (_stage.Shop.buyRefillBlueHearts ()) {
				setup ();
			}
		}

		private void buyByCoin ()
		{
			if (!checkNeedRefill ()) {
				return;
			}
			SoundManager.Instance ().play (SoundManager.Instance ().soundClick);
			SoundManager.Instance ().play (SoundManager.Instance ().soundBuyCoins);
			if (_stage.Shop.buyRefillBlueHeartsByCoins ()) {
				setup ();
			}
		}
	}
}
