/*
 * Drives the daily contest popup, which shows one of three panels: the result of a finished
 * contest, a closed notice, or the open contest with three grade tabs. setup finds and caches the
 * scene objects, binds the buttons and calls setupContest, which chooses the panel and the active
 * grade from PlayerData and DailyContestCache. While the popup is active, viewUpdate ticks once a
 * second to redraw the rank gauge, the result rank text and the countdown, and it closes the popup
 * when the contest is no longer enabled. Grades and contests are keyed by a gradeTS string, which
 * is the grade name followed by the contest timestamp.
 */
using UnityEngine;
using UnityEngine.UI;
using logic;
using misc;

namespace view {
	using Text = UnityEngine.UI.Text;

	public class DailyContestPopup : PopupDialog {
		/// <summary>
		/// The rank gauge maps a fill from 0 to 1 onto this pixel span: the marker x is RankBaseX +
		/// RankWidth * fill, so a full gauge puts it at 776.
		/// </summary>
		private const float RankBaseX = 8;
		private const float RankWidth = 768;
		/// <summary>
		/// The result description box uses the taller height only when a coin reward line is shown
		/// under the reward text.
		/// </summary>
		private const float ResultDescHeightForNormal = 160;
		private const float ResultDescHeightWithCoins = 212;

		/// <summary>
		/// These UI references are static, so they are looked up once and then reused by every
		/// later instance of the popup. The scene paths under _inside must therefore stay stable.
		/// </summary>
		private static GameObject Close = null;
		private static GameObject ContestResult;
		private static GameObject ContestClosed;
		private static GameObject ContestOpen;
		private static GameObject ContestTabs;
		private static GameObject ContestGr01;
		private static GameObject ContestGr02;
		private static GameObject ContestGr03;
		private static Text Title;
		private static Text TimeLeft;
		private static Text CoinRewardCoins;

		private float _refreshSec;
		private float _timerRefreshSec;

		private string _stageName;
		private bool _isEnabled;
		private bool _isClosed;

		private int _currentVersion = -1;
		private GameObject _currentContest;
		private string _currentContestGrade;
		private RectTransform _myGaugeRT;
		private Image _myRankPointImage;
		private RectTransform _myRankPointRT;
		private Text _myRankPointPercentText;
		private Text _myRankPointOrdinalText;
		private Image _myRankPointFaceImage;
		private Image _rewardItemImage;
		private GameObject _desc;
		private GameObject _backDesc;
		private int _refreshCounterForMyRank;
		private int _refreshCounterForGetRank;

		/// <summary>
		/// Result animation step: 0 is idle, setupContestResult sets it to 1, the next update moves
		/// it to 2, and the update after that sets the hero animator and moves it to 3, where it
		/// stays.
		/// </summary>
		private int _refreshCounterForResult;
		private bool _resultWin;
		/// <summary>
		/// This stays null until a result has been shown, and setupResultRank does nothing while it
		/// is null.
		/// </summary>
		private string _gradeTSForResult;

		/// <summary>
		/// The popup does not pause the platform or the view, so the game keeps running underneath
		/// it.
		/// </summary>
		public DailyContestPopup(ViewParent viewParent, Platform platform) : base(viewParent, platform, "/Game/DailyContest", Platform.PopupIncident.DAILYCONTEST) {
			_needPlatformPause = false;
			_needViewPause = false;

			_currentContest = null;
			_currentContestGrade = null;

			_refreshCounterForResult = 0;
			_gradeTSForResult = null;
		}

		/// <summary>
		/// An arg of 1 opens the result panel and any other value opens the contest panel. The
		/// counters and flags are reset here because the same instance can be set up again.
		/// </summary>
		protected override bool setup(int arg) {
			_refreshCounterForResult = 0;

			_isEnabled = false;
			_isClosed = false;

			if (Close == null) {
				Close = GameObject.Find(_inside + "/Close");
			}
			if (ContestResult == null) {
				ContestResult = GameObject.Find(_inside + "/ContestResult");
			}
			if (ContestClosed == null) {
				ContestClosed = GameObject.Find(_inside + "/ContestClosed");
			}
			if (ContestOpen == null) {
				ContestOpen = GameObject.Find(_inside + "/ContestOpen");
			}
			if (ContestTabs == null) {
				ContestTabs = GameObject.Find(_inside + "/ContestOpen/Tabs");
			}
			// The Needed cost block holds one variant for each grade, so each grade panel hides
			// the other two variants. This happens only on the first lookup, and only the Gr01
			// cost is filled in, from Common.CoinsForGr01.
			if (ContestGr01 == null) {
				ContestGr01 = GameObject.Find(_inside + "/ContestOpen/Gr01");
				Transform needed = ContestGr01.transform.Find("Bottom/Enter/Needed");
				needed.Find("Gr02").gameObject.SetActive(false);
				needed.Find("Gr03").gameObject.SetActive(false);
				needed.Find("Gr01/Count").GetComponent<Text>().text = Common.CoinsForGr01.ToString();
			}
			if (ContestGr02 == null) {
				ContestGr02 = GameObject.Find(_inside + "/ContestOpen/Gr02");
				Transform needed = ContestGr02.transform.Find("Bottom/Enter/Needed");
				needed.Find("Gr01").gameObject.SetActive(false);
				needed.Find("Gr03").gameObject.SetActive(false);
			}
			if (ContestGr03 == null) {
				ContestGr03 = GameObject.Find(_inside + "/ContestOpen/Gr03");
				Transform needed = ContestGr03.transform.Find("Bottom/Enter/Needed");
				needed.Find("Gr01").gameObject.SetActive(false);
				needed.Find("Gr02").gameObject.SetActive(false);
			}
			if (Title == null) {
				Title = GameObject.Find(_inside + "/ContestOpen/TitleBack/Title").GetComponent<Text>();
			}
			if (TimeLeft == null) {
				TimeLeft = GameObject.Find(_inside + "/ContestOpen/TimeLeft/Time").GetComponent<Text>();
			}
			if (CoinRewardCoins == null) {
				CoinRewardCoins = GameObject.Find(_inside + "/ContestOpen/CoinReward/Coins").GetComponent<Text>();
			}

			// This pushes a back handler that closeAndResetAndroidBack pops again, so every path
			// that closes the popup must go through that method to keep the back stack balanced.
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);

			ViewHelper.setupButton(Close, closeAndResetAndroidBack);
			ViewHelper.setupButton(ContestResult, closeAndResetAndroidBack);
			ViewHelper.setupButton(ContestTabs.transform.Find("Gr01").gameObject, () => {
				SoundManager.Instance().play(SoundManager.Instance().soundClick);
				selectContest("Gr01");
			});
			ViewHelper.setupButton(ContestTabs.transform.Find("Gr02").gameObject, () => {
				SoundManager.Instance().play(SoundManager.Instance().soundClick);
				selectContest("Gr02");
			});
			ViewHelper.setupButton(ContestTabs.transform.Find("Gr03").gameObject, () => {
				SoundManager.Instance().play(SoundManager.Instance().soundClick);
				selectContest("Gr03");
			});

			setupContest(arg == 1);

			SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideIn);

			return true;
		}

		/// <summary>
		/// Each of the three refreshers keeps its own timer or counter, so they run independently
		/// of one another.
		/// </summary>
		public override void viewUpdate(float dt) {
			if (!_isActiveNow)
				return;

			refresh(dt);
			refreshTime(dt);

			refreshResult(dt);
		}

		/// <summary>
		/// Elapsed time builds up until it reaches one second and is then reset to 0, not reduced
		/// by one second. Any time past the second is dropped, so the ticks are roughly one second
		/// apart.
		/// </summary>
		private void refresh(float dt) {
			_refreshSec += dt;
			if (_refreshSec < 1)
				return;
			_refreshSec = 0;

			if ((_refreshCounterForMyRank++ % 1) == 0) {
				setupMyRank();
				setupResultRank();
			}
		}

		/// <summary>
		/// The countdown shows minutes and seconds. For example, 125 seconds left gives 125/60 = 2
		/// and 125%60 = 5, shown as "02:05". Once fewer than 1 second remains, or if the contest
		/// was never enabled, it shows OVER and calls closeContest on every tick, and closeContest
		/// guards against running twice.
		/// </summary>
		private void refreshTime(float dt) {
			_timerRefreshSec += dt;
			if (_timerRefreshSec < 1)
				return;
			_timerRefreshSec = 0;

			string timestr = "OVER";
			if (_isEnabled) {
				long leftsecs = DailyContestCache.Instance().secLeft();
				if (leftsecs >= 1) {
					int sec = (int)leftsecs;
					timestr = string.Format("{0:D2}:{1:D2}", sec / 60, sec % 60);
				} else {
					_isEnabled = false;
				}
			}
			TimeLeft.text = timestr;

			if (!_isEnabled) {
				closeContest();
			}
		}

		/// <summary>
		/// This delays the hero animation by two updates after the result panel appears. A win
		/// fires the laugh trigger and a loss fires the cry trigger, on a controller chosen by the
		/// current hero's name.
		/// </summary>
		private void refreshResult(float dt) {
			if (_refreshCounterForResult == 1) {
				_refreshCounterForResult++;
				return;
			} else if (_refreshCounterForResult == 2) {
				Animator heroAnimator = ContestResult.transform.Find("Hero").GetComponent<Animator>();
				BaseHero.HeroType currentHero = (BaseHero.HeroType)PlayerData.getHero();
				string currentHeroName = Helper.GetHeroName(currentHero);
				heroAnimator.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[("ContestResult" + currentHeroName)];
				if (_resultWin) {
					heroAnimator.SetTrigger("laugh");
				} else {
					heroAnimator.SetTrigger("cry");
				}
				_refreshCounterForResult++;
				return;
			}
		}

		/// <summary>
		/// With no contest, or a timestamp of 0, the closed panel is shown and the grade is
		/// cleared. Because _isEnabled stays false in that case, the next timer tick closes the
		/// popup unless the result panel is showing.
		/// </summary>
		private void setupContest(bool showResult) {
			if (showResult) {
				setupContestResult();
			} else {
				ContestResult.SetActive(false);

				DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
				if ((contest == null) || (contest.timestamp == 0)) {
					_currentContest = null;
					_currentContestGrade = null;
					ContestClosed.SetActive(true);
					ContestOpen.SetActive(false);
					return;
				}
				ContestClosed.SetActive(false);
				ContestOpen.SetActive(true);

				_isEnabled = contest.enable;
				Title.text = contest.desc;

				string coins = contest.crw1.ToString("N0") + "\n" + contest.crw2.ToString("N0") + "\n" + contest.crw3.ToString("N0") + "\n" + contest.crw30p.ToString("N0");
				CoinRewardCoins.text = coins;
				setEntersText(true);

				bool enable_gr01 = false;
				bool enable_gr02 = false;
				bool enable_gr03 = false;
				bool joined = false;

				// The grade is chosen from the highest down. A joined Gr03 or a Gr03 ticket comes
				// first, then a joined Gr02 or a Gr02 ticket, then Gr01. Joined means the stored
				// gradeTS equals the grade plus this contest's timestamp. Only the chosen grade
				// gets an active Enter button, and the others show the disabled variant.
				string gradeJoined = PlayerData.getDailyContest("gradeTS");
				if (gradeJoined == "Gr03" + contest.timestamp.ToString()) {
					enable_gr03 = true;
					joined = true;
				} else if (PlayerData.getDailyContestInt("ticketGr03") > 0) {
					enable_gr03 = true;
				} else if (gradeJoined == "Gr02" + contest.timestamp.ToString()) {
					enable_gr02 = true;
					joined = true;
				} else if (PlayerData.getDailyContestInt("ticketGr02") > 0) {
					enable_gr02 = true;
				} else if (gradeJoined == "Gr01" + contest.timestamp.ToString()) {
					enable_gr01 = true;
					joined = true;
				} else {
					enable_gr01 = true;
				}

				GameObject entergr01 = ContestGr01.transform.Find("Bottom/Enter").gameObject;
				GameObject entergr02 = ContestGr02.transform.Find("Bottom/Enter").gameObject;
				GameObject entergr03 = ContestGr03.transform.Find("Bottom/Enter").gameObject;
				GameObject enterover1gr01 = ContestGr01.transform.Find("Bottom/EnterDisable").gameObject;
				GameObject enterover1gr02 = ContestGr02.transform.Find("Bottom/EnterDisable").gameObject;
				GameObject enterover1gr03 = ContestGr03.transform.Find("Bottom/EnterDisable").gameObject;

				entergr01.SetActive(enable_gr01);
				enterover1gr01.SetActive(!enable_gr01);
				entergr02.SetActive(enable_gr02);
				enterover1gr02.SetActive(!enable_gr02);
				entergr03.SetActive(enable_gr03);
				enterover1gr03.SetActive(!enable_gr03);

				Text entergr01text = entergr01.transform.Find("Text").GetComponent<Text>();
				Text entergr02text = entergr02.transform.Find("Text").GetComponent<Text>();
				Text entergr03text = entergr03.transform.Find("Text").GetComponent<Text>();
				GameObject entergr01Needed = entergr01.transform.Find("Needed").gameObject;
				GameObject entergr02Needed = entergr02.transform.Find("Needed").gameObject;
				GameObject entergr03Needed = entergr03.transform.Find("Needed").gameObject;
				Text enterover1gr01text = enterover1gr01.transform.Find("Text").GetComponent<Text>();
				Text enterover1gr02text = enterover1gr02.transform.Find("Text").GetComponent<Text>();
				Text enterover1gr03text = enterover1gr03.transform.Find("Text").GetComponent<Text>();

				GameObject trophy = ContestTabs.transform.Find("TrophyOn").gameObject;
				Image tabImageGr01 = ContestTabs.transform.Find("Gr01").GetComponent<Image>();
				Image tabImageGr02 = ContestTabs.transform.Find("Gr02").GetComponent<Image>();
				Image tabImageGr03 = ContestTabs.transform.Find("Gr03").GetComponent<Image>();
				Text tabTextGr01 = tabImageGr01.transform.Find("Text").GetComponent<Text>();
				Text tabTextGr02 = tabImageGr02.transform.Find("Text").GetComponent<Text>();
				Text tabTextGr03 = tabImageGr03.transform.Find("Text").GetComponent<Text>();

				bool enableAct_gr01 = false;
				bool enableAct_gr02 = false;
				bool enableAct_gr03 = false;
				bool enable_trophy = false;
				// For the chosen grade, the cost block shows only when the player has not joined,
				// and the button text switches between first-time entry and entering again. Lower
				// grades get the not-allowed text, and higher grades get the no-ticket text with
				// that league's name. The trophy shows only for Gr03.
				if (enable_gr03) {
					entergr03Needed.SetActive(!joined);
					entergr03text.text = (joined ? logic.Text.dailyContestEnterAgain : logic.Text.dailyContestEnterFirstTime);
					enterover1gr01text.text = logic.Text.dailyContestEnterDisableNotAllow;
					enterover1gr02text.text = logic.Text.dailyContestEnterDisableNotAllow;
					enableAct_gr03 = true;
					enable_trophy = true;
					selectContest("Gr03");
				} else if (enable_gr02) {
					entergr02Needed.SetActive(!joined);
					entergr02text.text = joined ? logic.Text.dailyContestEnterAgain : logic.Text.dailyContestEnterFirstTime;
					enterover1gr01text.text = logic.Text.dailyContestEnterDisableNotAllow;
					enterover1gr03text.text = string.Format(logic.Text.dailyContestEnterDisableNoTicket, logic.Text.dailyContestLeagues["Gr03"]);
					enableAct_gr02 = true;
					selectContest("Gr02");
				} else {
					entergr01Needed.SetActive(!joined);
					entergr01text.text = joined ? logic.Text.dailyContestEnterAgain : logic.Text.dailyContestEnterFirstTime;
					enterover1gr02text.text = string.Format(logic.Text.dailyContestEnterDisableNoTicket, logic.Text.dailyContestLeagues["Gr02"]);
					enterover1gr03text.text = string.Format(logic.Text.dailyContestEnterDisableNoTicket, logic.Text.dailyContestLeagues["Gr03"]);
					enableAct_gr01 = true;
					selectContest("Gr01");
				}

				// Only the active grade's tab gets the normal sprite and colored text, and the
				// other tabs use the disabled sprite and plain text.
				tabImageGr01.sprite = enableAct_gr01 ? SpritesPool.loadSprite("interfacedata/bt_Gr01") : SpritesPool.loadSprite("interfacedata/bt_Gr01_disable");
				tabImageGr02.sprite = enableAct_gr02 ? SpritesPool.loadSprite("interfacedata/bt_Gr02") : SpritesPool.loadSprite("interfacedata/bt_Gr02_disable");
				tabImageGr03.sprite = enableAct_gr03 ? SpritesPool.loadSprite("interfacedata/bt_Gr03") : SpritesPool.loadSprite("interfacedata/bt_Gr03_disable");
				tabTextGr01.text = enableAct_gr01 ? "<color=#e8ef6f>" + logic.Text.dailyContestLeagues["Gr01"] + "</color>" : logic.Text.dailyContestLeagues["Gr01"];
				tabTextGr02.text = enableAct_gr02 ? "<color=#ffcf25>" + logic.Text.dailyContestLeagues["Gr02"] + "</color>" : logic.Text.dailyContestLeagues["Gr02"];
				tabTextGr03.text = enableAct_gr03 ? "<color=#ff904d>" + logic.Text.dailyContestLeagues["Gr03"] + "</color>" : logic.Text.dailyContestLeagues["Gr03"];

				trophy.SetActive(enable_trophy);

				// Passing 1 makes the accumulated time reach at least one second, so the countdown
				// text and the closed check run at once instead of on the next tick.
				refreshTime(1);
			}
		}

		/// <summary>
		/// The reward count stands for the outcome: 0 or less is a loss. For contestPoint rewards,
		/// 10, 7, 5 and 3 map to the coin amounts crw1, crw2, crw3 and crw30p, labelled 1st, 2nd,
		/// 3rd and top 30%. Any other reward name counts as a Gr02 ticket.
		/// </summary>
		private void setupContestResult() {
			_refreshCounterForResult = 1;

			ContestResult.SetActive(true);
			ContestClosed.SetActive(false);
			ContestOpen.SetActive(false);

			string gradeTS = PlayerData.getDailyContest("gradeTS");
			string rewardName = PlayerData.getDailyContest("rewardName");
			int rewardCount = PlayerData.getDailyContestInt("rewardCount");

			string textStr = logic.Text.dailyContestResultFail;
			string coinRewardText = null;
			Sprite rewardIcon = null;
			bool isWin = false;
			if (rewardCount > 0) {
				isWin = true;
				string rewardItem;
				if (rewardName == "contestPoint") {
					rewardItem = logic.Text.dailyContestTrophy;
					rewardIcon = SpritesPool.loadSprite("interfacedata/rewardTrophyCoin");
					if (rewardCount == 10) {
						int coin = PlayerData.getDailyContestInt("crw1");
						coinRewardText = string.Format(logic.Text.dailyContestResultRewardCoin, coin.ToString("N0"));
						giveRewardCoins(string.Format(logic.Text.dailyContestOrdinalRank, 1), coin);
					} else if (rewardCount == 7) {
						int coin = PlayerData.getDailyContestInt("crw2");
						coinRewardText = string.Format(logic.Text.dailyContestResultRewardCoin, coin.ToString("N0"));
						giveRewardCoins(string.Format(logic.Text.dailyContestOrdinalRank, 2), coin);
					} else if (rewardCount == 5) {
						int coin = PlayerData.getDailyContestInt("crw3");
						coinRewardText = string.Format(logic.Text.dailyContestResultRewardCoin, coin.ToString("N0"));
						giveRewardCoins(string.Format(logic.Text.dailyContestOrdinalRank, 3), coin);
					} else if (rewardCount == 3) {
						int coin = PlayerData.getDailyContestInt("crw30p");
						coinRewardText = string.Format(logic.Text.dailyContestResultRewardCoin, coin.ToString("N0"));
						giveRewardCoins(string.Format(logic.Text.dailyContestPercentRank, 30), coin);
					}
				} else if (rewardName == "ticketGr03") {
					rewardItem = logic.Text.dailyContestLeagues["Gr03"] + logic.Text.dailyContestTicket;
					rewardIcon = SpritesPool.loadSprite("interfacedata/ticketGr03");
				} else {
					rewardItem = logic.Text.dailyContestLeagues["Gr02"] + logic.Text.dailyContestTicket;
					rewardIcon = SpritesPool.loadSprite("interfacedata/ticketGr02");
				}
				textStr = string.Format(logic.Text.dailyContestResultSuccess, rewardItem, rewardCount);
			}

			RectTransform desc = ContestResult.transform.Find("Desc").GetComponent<RectTransform>();
			Text rankDesc = ContestResult.transform.Find("Desc/RankText").GetComponent<Text>();
			Text rewardDesc = ContestResult.transform.Find("Desc/RewardText").GetComponent<Text>();
			Text rewardCoinDesc = ContestResult.transform.Find("Desc/RewardCoinText").GetComponent<Text>();
			Image image = ContestResult.transform.Find("RewardItem").GetComponent<Image>();

			// The box grows to the coin height only when one of the four contestPoint counts
			// matched and set the coin text.
			desc.sizeDelta = new Vector2(desc.sizeDelta.x, (coinRewardText != null) ? ResultDescHeightWithCoins : ResultDescHeightForNormal);

			rankDesc.text = null;
			rewardDesc.text = textStr;
			rewardCoinDesc.text = coinRewardText;
			image.enabled = (rewardIcon != null);
			image.sprite = rewardIcon;
			image.SetNativeSize();

			GameObject loseCover = ContestResult.transform.Find("LoseCover").gameObject;
			GameObject winCover = ContestResult.transform.Find("WinCover").gameObject;
			winCover.SetActive(isWin);
			loseCover.SetActive(!isWin);

			// refreshResult reads this two updates later to pick the laugh or cry trigger.
			_resultWin = isWin;

			// 내순위 받음!
			Networks.Instance().DCGetRank(gradeTS, 10, null);
			_platform.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTESTRANK, 0, null, gradeTS);
			_gradeTSForResult = gradeTS;

			// 결과 확인함!
			DailyContestCache.Instance().confirmShowCurrentContestResult();
		}

		/// <summary>
		/// A zero amount gives no coins, plays no sound and opens no popup. Otherwise the coins are
		/// added through the contest channel, and a resource confirmation popup names the rank
		/// label and the amount.
		/// </summary>
		private void giveRewardCoins(string rank, int count) {
			if (count == 0) {
				return;
			}

			SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
			_platform.addVillageCoins(count, Platform.AddCoinsChannel.BYCONTEST);

			string message = string.Format(logic.Text.dailyContestCoinReward, rank, count.ToString("N0"));
			_platform.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, (int)ResourceConfirmPopup.ResourceType.coin, null, message);
		}

		/// <summary>
		/// Any grade other than Gr02 or Gr03 falls back to Gr01. Exactly one grade panel is left
		/// active, and the per-panel references are then bound again to that panel.
		/// </summary>
		private void selectContest(string gr) {
			_currentContestGrade = gr;
			if (gr == "Gr02") {
				_currentContest = ContestGr02;
			} else if (gr == "Gr03") {
				_currentContest = ContestGr03;
			} else {
				_currentContest = ContestGr01;
			}
			ContestGr01.SetActive(_currentContest == ContestGr01);
			ContestGr02.SetActive(_currentContest == ContestGr02);
			ContestGr03.SetActive(_currentContest == ContestGr03);
			setupCurrentContest();

		}

		/// <summary>
		/// The cached gauge, marker, text and description fields all point into the selected
		/// grade's panel, so setupMyRank must not run before this has run at least once. The reward
		/// icon shows what the next step up is: Gr01 shows a Gr02 ticket, Gr02 shows a Gr03 ticket,
		/// and Gr03 shows the trophy coin.
		/// </summary>
		private void setupCurrentContest() {
			_myGaugeRT = _currentContest.transform.Find("MyRank/Back/MyGauge").GetComponent<RectTransform>();
			Transform myPoint = _currentContest.transform.Find("MyRank/Back/MyPoint");
			_myRankPointImage = myPoint.GetComponent<Image>();
			_myRankPointRT = myPoint.GetComponent<RectTransform>();
			_myRankPointPercentText = myPoint.Find("Percent").GetComponent<Text>();
			_myRankPointOrdinalText = myPoint.Find("Ordinal").GetComponent<Text>();
			_myRankPointFaceImage = myPoint.Find("Face").GetComponent<Image>();
			_rewardItemImage = _currentContest.transform.Find("MyRank/Back/Reward/Item").GetComponent<Image>();
			_desc = _currentContest.transform.Find("MyRank/Desc").gameObject;
			_backDesc = _currentContest.transform.Find("MyRank/Back/Desc").gameObject;

			Text desc = _desc.GetComponent<Text>();
			if (_currentContestGrade == "Gr02") {
				desc.text = logic.Text.dailyContestDescForGr02;
				_rewardItemImage.sprite = SpritesPool.loadSprite("interfacedata/ticketGr03");
			} else if (_currentContestGrade == "Gr03") {
				desc.text = logic.Text.dailyContestDescForGr03;
				_rewardItemImage.sprite = SpritesPool.loadSprite("interfacedata/rewardTrophyCoin");
			} else {
				desc.text = logic.Text.dailyContestDescForGr01;
				_rewardItemImage.sprite = SpritesPool.loadSprite("interfacedata/ticketGr02");
			}
			_rewardItemImage.SetNativeSize();

			BaseHero.HeroType currentHero = (BaseHero.HeroType)PlayerData.getHero();
			string currentHeroName = Helper.GetHeroName(currentHero);
			string faceName = "face_" + currentHeroName;
			_myRankPointFaceImage.sprite = SpritesPool.loadSprite("interfacedata/" + faceName);

			GameObject enter = _currentContest.transform.Find("Bottom/Enter").gameObject;
			GameObject rank = _currentContest.transform.Find("Bottom/Rank").gameObject;
			ViewHelper.setupButton(enter, requestJoin);
			ViewHelper.setupButton(rank, requestRank);

			setupMyRank();
		}

		/// <summary>
		/// The stored myRank value holds three cases. 0 means no rank yet, and the description is
		/// shown instead of the marker. 1 to 999 is an exact place, with the fill taken from
		/// totalCount. 1000 or more is a percentile times 1000. For example, rank 1 of 200 gives a
		/// fill of 1 - 0/200 = 1, which puts the marker x at 776.
		/// </summary>
		private void setupMyRank() {
			if (string.IsNullOrEmpty(_currentContestGrade)) {
				return;
			}

			DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
			if ((contest == null) || (contest.timestamp == 0)) {
				return;
			}

			string gradeTS = _currentContestGrade + contest.timestamp.ToString();
			int rank = PlayerData.getDailyContestEachValue(gradeTS, "myRank");
			int totalCount = PlayerData.getDailyContestEachValue(gradeTS, "totalCount");
			float gaugeFill;
			if (rank == 0) {
				// 기본값
				_desc.SetActive(true);
				_myRankPointImage.enabled = false;
				_myRankPointPercentText.text = null;
				_myRankPointOrdinalText.text = null;

				gaugeFill = 0;
			} else if (rank < 1000) {
				// 실제순위
				_desc.SetActive(false);
				_myRankPointImage.enabled = true;
				_myRankPointPercentText.text = null;
				_myRankPointOrdinalText.text = string.Format(logic.Text.dailyContestOrdinalRank, rank);

				if (totalCount == 0) {
					gaugeFill = 0;
				} else {
					// A better place gives a fuller gauge. With rank 101 of 200, the fill is 1 -
					// 100/200 = 0.5, so the gauge is 384 pixels wide.
					gaugeFill = 1.0f - (rank - 1) / (float)totalCount;
				}
				gaugeFill = Mathf.Clamp(gaugeFill, 0, 1);
			} else {
				// 퍼센트
				_desc.SetActive(false);
				_myRankPointImage.enabled = true;
				// For example, 25000 / 1000 = 25, so the text shows 25% and the fill is 0.75.
				// Values of 100000 or more are capped at 99%.
				int rankPercent = rank / 1000;
				rankPercent = Mathf.Clamp(rankPercent, 1, 99);
				_myRankPointPercentText.text = string.Format(logic.Text.dailyContestPercentRank, rankPercent);
				_myRankPointOrdinalText.text = null;

				gaugeFill = 1.0f - rankPercent / 100.0f;
			}

			_myRankPointRT.anchoredPosition = new Vector2(RankBaseX + RankWidth * gaugeFill, _myRankPointRT.anchoredPosition.y);
			_myGaugeRT.sizeDelta = new Vector2(RankWidth * gaugeFill, _myGaugeRT.sizeDelta.y);

			Text backDesc = _backDesc.GetComponent<Text>();
			string backDescString = logic.Text.dailyContestRankDescForGr01;
			if (_currentContestGrade == "Gr02") {
				backDescString = logic.Text.dailyContestRankDescForGr02;
			} else if (_currentContestGrade == "Gr03") {
				backDescString = logic.Text.dailyContestRankDescForGr03;
			}

			// This converts the fill back into a top percentage, clamped to the range 1 to 100.
			// With a fill of 1 the result is 0, which is raised to 1 and shown as "1%". With a
			// fill of 0.75 the result is 25, shown as "25%". Anything worse than 30% hides the
			// hint line.
			int p = (int)((1.0f - gaugeFill) * 100);
			p = Mathf.Clamp(p, 1, 100);
			if (p > 30) {
				backDesc.text = null;
			} else {
				backDesc.text = string.Format(backDescString, p.ToString() + "%");
			}
		}

		/// <summary>
		/// This runs once a second but acts only while the result panel is visible and a result key
		/// is stored. It uses the same rank encoding as setupMyRank, and a rank of 0 leaves the
		/// line empty.
		/// </summary>
		private void setupResultRank() {
			if (!ContestResult.activeSelf) {
				return;
			}

			// 결과 rank정보가 준비되지 않음
			if (_gradeTSForResult == null) {
				return;
			}

			string gradeTS = _gradeTSForResult;
			int rank = PlayerData.getDailyContestEachValue(gradeTS, "myRank");
			string rankString = string.Empty;
			if (rank == 0) {
				// string.Empty
			} else if (rank < 1000) {
				// 실제순위
				rankString = string.Format(logic.Text.dailyContestOrdinalRank, rank);
			} else {
				// 퍼센트
				int rankPercent = rank / 1000;
				rankPercent = Mathf.Clamp(rankPercent, 1, 99);
				rankString = string.Format(logic.Text.dailyContestPercentRank, rankPercent);
			}

			if (rankString != string.Empty) {
				rankString = string.Format(logic.Text.dailyContestResultRank, rankString);
			}
			Text rankDesc = ContestResult.transform.Find("Desc/RankText").GetComponent<Text>();
			rankDesc.text = rankString;
		}

		/// <summary>
		/// This asks the network for the rank data of the current grade and contest and opens the
		/// rank popup for the same key. It stops early if there is no grade or no live contest.
		/// </summary>
		private void requestRank() {
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			if (string.IsNullOrEmpty(_currentContestGrade)) {
				return;
			}

			DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
			if ((contest == null) || (contest.timestamp == 0)) {
				return;
			}

			string gradeTS = _currentContestGrade + contest.timestamp.ToString();
			Networks.Instance().DCGetRank(gradeTS, 10, null);
			_platform.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTESTRANK, 0, null, gradeTS);
		}

		/// <summary>
		/// Once the contest is no longer enabled, pressing Enter requests fresh contest data and
		/// closes the popup instead of joining. The stage starts only after requestJoin returns
		/// true.
		/// </summary>
		private void requestJoin() {
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			if (!_isEnabled) {
				DailyContestCache.Instance().requestDailyContest(null);
				closeAndResetAndroidBack();
				return;
			}

			if (string.IsNullOrEmpty(_currentContestGrade)) {
				return;
			}

			DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
			if ((contest == null) || (contest.timestamp == 0)) {
				return;
			}

			string gradeTS = _currentContestGrade + contest.timestamp.ToString();

			// Entering Gr01 costs coins, but only when the stored gradeTS does not already match
			// this contest's Gr01 key. When payment fails, nothing else happens. Re-entering Gr01,
			// or entering Gr02 or Gr03, skips payment.
			if ((_currentContestGrade == "Gr01") && (gradeTS != PlayerData.getDailyContest("gradeTS"))) {
				if (_platform.Shop.payToEnterGr01()) {
					SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
					if (DailyContestCache.Instance().requestJoin(gradeTS)) {
						startStage();
					}
				}
				return;
			}

			if (DailyContestCache.Instance().requestJoin(gradeTS)) {
				startStage();
			}
		}

		private void startStage() {
			DailyContestCache.Instance().start();
		}

		/// <summary>
		/// The _isClosed flag limits this to one run, although refreshTime keeps calling it every
		/// second. It also does nothing while the result panel is visible, so a result is never
		/// closed by the countdown.
		/// </summary>
		private void closeContest() {
			if (_isClosed) {
				return;
			}
			if (ContestResult.activeSelf) {
				return;
			}

			TimeLeft.text = "OVER";
			setEntersText(false);
			_isClosed = true;

			DailyContestCache.Instance().requestDailyContest(null);
			closeAndResetAndroidBack();
		}

		private void setEntersText(bool open) {
		}

		/// <summary>
		/// This plays the slide-out sound, closes the dialog and then pops the back handler that
		/// setup pushed.
		/// </summary>
		private void closeAndResetAndroidBack() {
			SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideOut);
			closeWS();
			_platform.InputManager.popAndroidBackFunc();
		}
	}
}
