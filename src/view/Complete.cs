/*
 * Runs the stage-complete screen: it fills in stars, title, result and coin rows, then plays a
 * timed sequence before leaving the stage. The constructor looks up the UI objects once, keeps
 * them in static fields, and registers showComplete to run when the stage controller enters
 * COMPLETE. After that, viewUpdate is called each frame and steps _state through 0, 1, 2 and 100
 * while the animator is idle. Along the way it awards coins, shows hero reactions and opens reward
 * and rank popups. A screen touch then calls end(), which hides the panel and, once the animator
 * reaches "Off", moves the stage to END or RESTART.
 */
using logic;
using logic.level;
using misc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    public class Complete
    {
        /// <summary>
        /// Shared by every instance and found by scene path only while still null, so a later
        /// Complete reuses the objects the first one found.
        /// </summary>
        private static GameObject Firework = null;
        private static GameObject ReplayShareBtn = null;
        private static GameObject AdDoubleBtn = null;
        private static Text ContestInfoRankPercent = null;
        private static Text ContestInfoRankOrdinal = null;
        private static Text ContestInfoTime = null;
        private static Text ResultText = null;
        private static Image TargetItem = null;
        private static Text LackText = null;
        private static Image BubbleImg = null;

        private List<misc.Tuple<GameObject, GameObject, Text>> _goalObjects = null;
        private Stage _stage = null;
        private Animator _animator = null;
        /// <summary>
        /// Step of the viewUpdate sequence: 0 waits for idle, 1 waits before hero reactions, 2
        /// waits before popups, and 100 waits for a touch.
        /// </summary>
        private int _state = 0;
        private int _stateCount = 0;
        private float _stateSec = 0;
        /// <summary>
        /// Game.Coins as it was when showComplete ran; this is the amount viewUpdate adds to the
        /// village.
        /// </summary>
        private int _stageCoins = 0;
        private bool _missionComplete = false;
        /// <summary>
        /// Pairs UIController.use with release: showComplete calls use only when this is false, and
        /// end/releaseGameObjects call release only when it is true.
        /// </summary>
        private bool _isActiveNow = false;
        /// <summary>
        /// Set by the full-screen Back button and cleared when the screen opens and when state 100
        /// begins, so touches made before the popups appear do not close the screen.
        /// </summary>
        private bool _screenTouched = false;

        /// <summary>
        /// Time accumulated since the last contest-info refresh; it is reset to zero once it
        /// reaches one second.
        /// </summary>
        private float _secUpdateDailyContestInfo = 0f;
        private GameObject _coinTextObj = null;

        /// <summary>
        /// Leaves the firework and both buttons hidden on every construction, even when the static
        /// objects were found by an earlier instance.
        /// </summary>
        public Complete(Stage stage)
        {
            _stage = stage;
            _animator = GameObject.Find("/Game/Complete").GetComponent<Animator>();

            if (Complete.Firework == null)
                Complete.Firework = GameObject.Find("/Game/Complete/FireworkBlue");
            Complete.Firework.GetComponent<ParticleSystem>().Stop();
            Complete.Firework.SetActive(false);

            if (Complete.ReplayShareBtn == null)
                Complete.ReplayShareBtn = GameObject.Find("/Game/Complete/ReplayShareBtn");
            Complete.ReplayShareBtn.SetActive(false);

            if (Complete.AdDoubleBtn == null)
                Complete.AdDoubleBtn = GameObject.Find("/Game/Complete/CompleteInfo/AdDoubleBtn");
            Complete.AdDoubleBtn.SetActive(false);

            // The share and ad-double buttons are wired again on each construction because the
            // bound delegates belong to this instance.
            ViewHelper.setupButton(ReplayShareBtn, shareRecording);
            ViewHelper.setupButton(AdDoubleBtn, showAdForDouble);

            if (Complete.ContestInfoRankPercent == null)
                Complete.ContestInfoRankPercent = GameObject.Find("/Game/Complete/ContestInfo/Rank/Percent").GetComponent<Text>();
            if (Complete.ContestInfoRankOrdinal == null)
                Complete.ContestInfoRankOrdinal = GameObject.Find("/Game/Complete/ContestInfo/Rank/Ordinal").GetComponent<Text>();
            if (Complete.ContestInfoTime == null)
                Complete.ContestInfoTime = GameObject.Find("/Game/Complete/ContestInfo/Time").GetComponent<Text>();

            if (Complete.ResultText == null)
                Complete.ResultText = GameObject.Find("/Game/Complete/CompleteInfo/Result").GetComponent<Text>();
            if (Complete.TargetItem == null)
                Complete.TargetItem = GameObject.Find("/Game/Complete/CompleteInfo/Target/Item").GetComponent<Image>();
            if (Complete.LackText == null)
                Complete.LackText = GameObject.Find("/Game/Complete/CompleteInfo/Bubble/Text").GetComponent<Text>();
            if (Complete.BubbleImg == null)
                Complete.BubbleImg = GameObject.Find("/Game/Complete/CompleteInfo/Bubble").GetComponent<Image>();

            // Until the stage controller enters COMPLETE, this view does nothing visible, and
            // viewUpdate returns early in any other state.
            _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.COMPLETE, showComplete);

            _state = 0;
        }

        /// <summary>
        /// Forces the panel away at once: "forceFinish" and "exit" are set so the animator can
        /// leave whatever state it is in. It does not transit the stage, unlike end().
        /// </summary>
        public void releaseGameObjects()
        {
            if (_isActiveNow) UIController.Instance().release();
            _isActiveNow = false;

            Complete.Firework.GetComponent<ParticleSystem>().Stop();
            Complete.Firework.SetActive(false);

            _animator.SetBool("show", false);
            _animator.SetTrigger("forceFinish");
            _animator.SetTrigger("exit");
        }

        /// <summary>
        /// Called every frame from state 100 after a touch, because _screenTouched stays true. The
        /// first call turns "show" off from an idle state, and a later call, once the animator has
        /// reached "Off", moves the stage on. In any other animator state it does nothing.
        /// </summary>
        private void end()
        {
            if (_isActiveNow) UIController.Instance().release();
            _isActiveNow = false;

            Complete.Firework.GetComponent<ParticleSystem>().Stop();
            Complete.Firework.SetActive(false);

            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") ||
                _animator.GetCurrentAnimatorStateInfo(0).IsName("IdleContest"))
            {
                _animator.SetBool("show", false);
            }
            else if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Off"))
            {
                transitToEnd();
            }
        }

        /// <summary>
        /// Decides where the stage goes after the screen. A contest always restarts. An event stage
        /// opened from an EVENT_STAGE notice restarts on grade 2 or lower. Every other case,
        /// including that event stage at grade 3, goes to END.
        /// </summary>
        private void transitToEnd()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event &&
                Notice.CurrentNotice != null &&
                Notice.CurrentNotice.type == (int)Notice.NoticeType.EVENT_STAGE)
            {
                int grade = _stage.Game.Goal.getGrade();
                if (grade <= 2)
                {
                    _stage.StateController.transit(Stage.State.RESTART);
                    return;
                }
            }
            else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                // Contest stages are never sent to END from here, whatever grade was reached.
                _stage.StateController.transit(Stage.State.RESTART);
                return;
            }

            _stage.StateController.transit(Stage.State.END);
        }

        private void shareRecording()
        {
            EveryplayManager.stopRecording();
            EveryplayManager.showShare();
        }

        private void showAdForDouble()
        {
            // doDoubleCoins runs if the rewarded ad completes; otherwise showFailToShowRewardedAd
            // opens the failure confirm popup.
            AdNetworks.Instance().showIncentivized(doDoubleCoins, showFailToShowRewardedAd, logic.Text.vungle_alertText_DoubleCoins);
        }

        /// <summary>
        /// Adds the current Game.Coins a second time, both to the village and to the game total.
        /// For example, 40 earned coins add 40 more, and the shown count becomes 80.
        /// </summary>
        private void doDoubleCoins()
        {
            int coins = _stage.Game.Coins;
            _stage.addVillageCoins(coins, Platform.AddCoinsChannel.BYDOUBLECOINSAD);
            _stage.Game.gainCoins(coins);

            // The UTC second stored here starts the cooldown that checkIfShowAdDoubleBtn checks
            // before offering the button again for this stage.
            long ts = Helper.GetUtcSec();
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            PlayerData.setStageStringValue(stage.chapter.id, stage.id, "timeCoinDoubled", "" + ts);

            // Passing true plays the "addCoins" animation and keeps the ad button hidden after
            // doubling.
            refreshEarnCoins(true);
        }

        private void showFailToShowRewardedAd()
        {
            _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.FAILTOSHOWREWARDEDAD, null, null);
        }

        private void touchScreen()
        {
            _screenTouched = true;
        }

        /// <summary>
        /// Transit function for COMPLETE. It resets the sequence to state 0, snapshots the coins,
        /// starts the show animation and fills in stars and text. The contest or regular layout is
        /// chosen through the "forContest" animator flag.
        /// </summary>
        private void showComplete()
        {
            if (!_isActiveNow) UIController.Instance().use();
            _isActiveNow = true;

            _state = 0;
            _stateSec = 0;
            _missionComplete = true;
            _stageCoins = _stage.Game.Coins;

            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            // Triggers left over from an earlier releaseGameObjects are cleared so they cannot cut
            // the new show animation short.
            _animator.ResetTrigger("forceFinish");
            _animator.ResetTrigger("exit");
            _animator.SetBool("show", true);
            _animator.SetBool("forContest", stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest);

            int grade = _stage.Game.Goal.getGrade();
            Image starFill1 = GameObject.Find("/Game/Complete/StarFills/Star1").GetComponent<Image>();
            Image starFill2 = GameObject.Find("/Game/Complete/StarFills/Star2").GetComponent<Image>();
            Image starFill3 = GameObject.Find("/Game/Complete/StarFills/Star3").GetComponent<Image>();
            // Each star is lit when grade exceeds its index; for example, grade 2 lights stars 1
            // and 2 and leaves star 3 dark.
            starFill1.enabled = (grade > 0);
            starFill2.enabled = (grade > 1);
            starFill3.enabled = (grade > 2);

            setupDesc();

            _screenTouched = false;
            // The Back object works as a full-screen touch catcher; the touch only takes effect in
            // state 100, through end().
            ViewHelper.setupButton("/Game/Complete/Back", touchScreen);

            // The share button appears only while a recording is running.
            ReplayShareBtn.SetActive(EveryplayManager.isRecording());
        }

        /// <summary>
        /// Event and contest stages show only the stage title in the EventTitle field. Other stages
        /// show the chapter title and the stage title in separate fields.
        /// </summary>
        private void setupTitle()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            Text worldText = GameObject.Find("/Game/Complete/StageTitle/World").GetComponent<Text>();
            Text stageText = GameObject.Find("/Game/Complete/StageTitle/Stage").GetComponent<Text>();
            Text eventTitleText = GameObject.Find("/Game/Complete/StageTitle/EventTitle").GetComponent<Text>();

            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event ||
                stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                worldText.text = "";
                stageText.text = "";
                eventTitleText.text = stage.title;
            }
            else
            {
                worldText.text = stage.chapter.title;
                stageText.text = stage.title;
                eventTitleText.text = "";
            }
        }

        /// <summary>
        /// Fills the static result rows from the goal state. For contest stages,
        /// updateDailyContestInfo later overwrites the bubble, lack text and, on non-time stages,
        /// the result text.
        /// </summary>
        private void setupDesc()
        {
            setupTitle();

            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            StageConfig.Goal goal = _stage.Game.Goal.getGoal();
            int grade = _stage.Game.Goal.getGrade();
            int targetCount = _stage.Game.Goal.getCurrentLogicCount();

            refreshEarnCoins();

            // target
            Sprite targetImg = ViewHelper.getEntityIcon(stage.type, stage.targetName, true);
            // The icon box is sized to twice the sprite's pixel rect, so a 64×64 sprite gets a
            // 128×128 box; a null sprite keeps the previous size.
            if (targetImg != null)
                Complete.TargetItem.GetComponent<RectTransform>().sizeDelta = targetImg.rect.size * 2;
            Complete.TargetItem.sprite = targetImg;

            // result
            Complete.ResultText.text = "";

            // Time stages show the elapsed timer, contests show nothing here, and others show
            // current count against the last (top) condition's count.
            if (stage.type == "time")
            {
                Complete.ResultText.text = Helper.GetTimerTime(_stage.Game.getElapsedMS());
            }
            else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                Complete.ResultText.text = null;
            }
            else
            {
                int goalCountMid = goal.conditions[goal.conditions.Count - 1].count;
                // Coin stages read like "120/150", while other types read like "12 : 15".
                string midMark = (stage.type == "coin") ? "/" : " : ";
                Complete.ResultText.text = string.Format("{0}{1}{2}", targetCount, midMark, goalCountMid);
            }

            // grade
            if (grade >= 3 || stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                // No "next star" hint at full grade or in a contest, so the bubble is hidden and
                // the lack text is emptied.
                Complete.BubbleImg.enabled = false;
                Complete.LackText.text = "";
                return;
            }

            // conditions[grade] is the condition for the next star, so grade 1 reads conditions[1]
            // and the hint talks about star 2.
            int goalGrade = grade + 1;
            Complete.BubbleImg.enabled = true;
            if (stage.type == "time")
            {
                int currentMS = _stage.Game.getElapsedMS();
                int timeLimitMS = _stage.Game.timeLimitMS;
                int goalCount = goal.conditions[grade].count;
                // The goal count is subtracted from the time limit, and the lack is elapsed time
                // past that point. For example, limit 60000, goal 20000 and elapsed 43250 give a
                // lack of 3250, formatted as 32 and 50.
                int goalRemainingMS = timeLimitMS - goalCount;
                int lackMS = currentMS - goalRemainingMS;
                Complete.LackText.text = string.Format(logic.Text.completeLackTimeDesc,
                                                       goalGrade,
                                                       lackMS / 100,
                                                       lackMS % 100);
            }
            else
            {
                int goalCount = goal.conditions[grade].count;
                // For example, needing 50 with 42 reached gives a lack of 8 toward the next star.
                int lackCount = goalCount - targetCount;
                Complete.LackText.text = string.Format(logic.Text.completeLackDesc,
                                                       goalGrade, lackCount);
            }
        }

        /// <summary>
        /// Shows the current Game.Coins in the coin row. The ad-double button is shown only when no
        /// doubling has just happened and checkIfShowAdDoubleBtn allows it.
        /// </summary>
        private void refreshEarnCoins(bool deactivateAdDoubleBtn = false)
        {
            GameObject obj = GameObject.Find("/Game/Complete/CompleteInfo/Coin/Coin");
            Text count = obj.transform.Find("Count").GetComponent<Text>();
            Animator animator = obj.GetComponent<Animator>();

            if (deactivateAdDoubleBtn) animator.SetTrigger("addCoins");

            int stageCoins = _stage.Game.Coins;
            count.text = stageCoins.ToString();

            bool showAdDoubleBtn = (!deactivateAdDoubleBtn) && checkIfShowAdDoubleBtn();
            AdDoubleBtn.SetActive(showAdDoubleBtn);
        }

        /// <summary>
        /// Offers doubling only on Normal stages without the DOUBLECOINS boost and with at least
        /// the minimum coins. The stage's stored doubling time plus the waiting seconds must also
        /// have passed.
        /// </summary>
        private bool checkIfShowAdDoubleBtn()
        {
            // A stored setting of 0 is treated as unset, and the value falls back to the default
            // in Common; the same applies to the waiting time below.
            int minCoins = PlayerData.getSettings("ADCminCoins");
            if (minCoins == 0) minCoins = Common.defaultMinimumCoinsForAdDoubleCoins;
            int waitingSec = PlayerData.getSettings("ADCwaitingSec");
            if (waitingSec == 0) waitingSec = Common.defaultSecWaitingTimeForReuseAdDoubleCoins;
            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Normal) return false;
            if (_stage.Game.boosts.isOn(Boosts.Type.DOUBLECOINS)) return false;
            if (_stage.Game.Coins < minCoins) return false;
            long curTime = Helper.GetUtcSec();
            string loggedTimeText = PlayerData.getStageStringValue(stage.chapter.id, stage.id, "timeCoinDoubled");
            // No stored time counts as time 0, so the cooldown has already passed for a stage
            // never doubled.
            if (string.IsNullOrEmpty(loggedTimeText)) loggedTimeText = "0";
            long loggedTime = Convert.ToInt64(loggedTimeText);

            // For example, a doubling logged at 1000 with 3600 waiting seconds hides the button
            // until UTC second 4600.
            long availableTime = loggedTime + waitingSec;
            if (curTime < availableTime) return false;

            return true;
        }

        /// <summary>
        /// Picks animations for the player hero and for the rival hero that matches the stage type.
        /// Grades 0 and 1 give the same reactions. At grade 3 and above, the rival's reaction
        /// depends on whether the top condition was strictly beaten.
        /// </summary>
        private void showHeroesFeeling()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            StageConfig.Goal goal = _stage.Game.Goal.getGoal();
            int grade = _stage.Game.Goal.getGrade();
            
            BaseHero.ActState heroFeeling = BaseHero.ActState.WIN;
            BaseHero.ActState otherFeeling = BaseHero.ActState.WIN;
            OtherHero.ResultChat otherChat = OtherHero.ResultChat.win;

            if (grade == 0)
            {
                heroFeeling = BaseHero.ActState.CRY;
                otherFeeling = BaseHero.ActState.LAUGH;
                otherChat = OtherHero.ResultChat.win;
            }
            else if (grade == 1)
            {
                heroFeeling = BaseHero.ActState.CRY;
                otherFeeling = BaseHero.ActState.LAUGH;
                otherChat = OtherHero.ResultChat.win;
            }
            else if (grade == 2)
            {
                // At grade 2, only coin stages let the player hero celebrate; other types still
                // cry.
                if (stage.type == "coin")
                    heroFeeling = BaseHero.ActState.WIN;
                else
                    heroFeeling = BaseHero.ActState.CRY;
                otherFeeling = BaseHero.ActState.LAUGH;
                otherChat = OtherHero.ResultChat.win;
            }
            else if (grade >= 3)
            {
                if (stage.type == "coin")
                    heroFeeling = BaseHero.ActState.WIN;
                else
                    heroFeeling = BaseHero.ActState.LAUGH;

                // Time stages compare getCurrentCount, while other types compare
                // getCurrentLogicCount, each against the last condition.
                int currentCount = (stage.type == "time") ?
                    _stage.Game.Goal.getCurrentCount() :
                    _stage.Game.Goal.getCurrentLogicCount();
                // Strictly greater makes the rival lose; equalling the top condition counts as a
                // draw.
                if (currentCount > goal.conditions[goal.conditions.Count - 1].count)
                {
                    otherFeeling = BaseHero.ActState.CRY;
                    otherChat = OtherHero.ResultChat.lose;
                }
                else
                {
                    otherFeeling = BaseHero.ActState.WIN;
                    otherChat = OtherHero.ResultChat.draw;
                }
            }

            _stage.Hero.showFeeling(heroFeeling);
            OtherHero hero = _stage.OtherHeroManager.getHero(stage.type);
            // The rival is looked up by stage type and may be absent, in which case only the
            // player hero reacts.
            if (hero != null)
            {
                hero.showFeeling(otherFeeling);
                hero.showResultChat(otherChat);
            }
        }

        // viewUpdate
        public void viewUpdate(float dt)
        {
            // The animator is found in the constructor; this check stops the update from running
            // without one.
            if (_animator == null) return;

            if (_stage.StateController.CurrentState != Stage.State.COMPLETE) return;

            // If the animator reaches "Finish" on its own, the stage is moved on at once without
            // waiting for a touch.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Finish"))
            {
                _animator.SetTrigger("exit");
                transitToEnd();
            }

            // This runs on every COMPLETE frame, idle or not, so the contest info keeps refreshing
            // during the sequence.
            updateDailyContestInfo(dt);

            // Steps 0 to 2 only advance while the animator sits in Idle or IdleContest, so the
            // sequence pauses during any other animation state.
            bool idle = (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") ||
                         _animator.GetCurrentAnimatorStateInfo(0).IsName("IdleContest"));
            // Step 0 and step 1 can both run in the same frame, since these are separate ifs; the
            // step-1 timer then starts with that frame's dt.
            if (_state == 0 && idle)
            {
                SoundManager.Instance().play(SoundManager.Instance().soundUIComplete);
                Complete.Firework.SetActive(true);
                Complete.Firework.GetComponent<ParticleSystem>().Play();

                // Stage coins, as they were when the screen showed, are added to the village once,
                // on the frame the animation first goes idle. Doubling through the ad adds them again.
                _stage.addVillageCoins(_stageCoins, Platform.AddCoinsChannel.BYPLAY);
                _state = 1;
                _stateSec = 0;
            }
            if (_state == 1 && idle)
            {
                _stateSec += dt;
                // Hero reactions wait 1.5 seconds of idle time after the fireworks start.
                if (_stateSec < 1.5f) return;

                showHeroesFeeling();
                _state = 2;
                _stateSec = 0;
            }
            if (_state == 2 && idle)
            {
                _stateSec += dt;

                PortalToGame.Stage stage = PortalToGame.CurrentStage;
                int grade = _stage.Game.Goal.getGrade();
                // The pause before popups grows with grade: 0.5 s for grade 0, 1.0 s for grade 1
                // or any contest above grade 0, 1.5 s for grade 2, and 2.0 s otherwise.
                if (grade == 0)
                {
                    if (_stateSec < 0.5f) return;
                }
                else if (grade == 1 ||
                         stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
                {
                    if (_stateSec < 1.0f) return;
                }
                else if (grade == 2)
                {
                    if (_stateSec < 1.5f) return;
                }
                else
                {
                    if (_stateSec < 2.0f) return;
                }

                // Each of these three calls checks its own conditions and may open nothing.
                giveEventStageReward();
                showDailyStageRank();
                showDailyContestRank();
                _screenTouched = false;
                // Step 100 sits in the else branch, so it starts counting only from the next
                // frame.
                _state = 100;
                _stateCount = 0;
                _stateSec = 0;
            }
            else if (_state == 100)
            {
                _stateSec += dt;

                // A touch only counts after 0.25 seconds in state 100; until then the flag is just
                // kept.
                if (_stateSec < 0.25f) return;

                if (_screenTouched) end();
            }
        }

        /// <summary>
        /// Grants the reward of the current EVENT_STAGE notice, only on grade 3 or above and only
        /// when no test server event stage is configured. It marks the notice confirmed both in
        /// local data and on the network, then opens a GOOD confirm popup listing the progress and
        /// reward.
        /// </summary>
        private void giveEventStageReward()
        {
            if (!string.IsNullOrEmpty(SettingsForNetwork.testServerEventStage)) return;

            int grade = _stage.Game.Goal.getGrade();

            if (grade <= 2) return;

            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event &&
                Notice.CurrentNotice != null &&
                Notice.CurrentNotice.type == (int)Notice.NoticeType.EVENT_STAGE)
            {
                long timestamp = Notice.CurrentNotice.timestamp;

                PlayerData.setNoticeValue(timestamp, "isConfirmed", 1);
                Networks.Instance().confirmNotice(timestamp);

                string reward = (string)Notice.CurrentNotice.rewardItem;
                int rewardCount = (int)Notice.CurrentNotice.rewardCount;
                int limit = Notice.CurrentNotice.limit;
                // The shown completion count is capped at the limit; for example, confCount 99
                // with limit 100 shows 100, and confCount 100 still shows 100.
                int confCount = Mathf.Min((Notice.CurrentNotice.confCount + 1), limit);

                string str = string.Format(logic.Text.eventStageSuccess, limit.ToString("N0"), confCount.ToString("N0"));

                // Only "coin" and "diamond" rewards are granted; any other reward item still gets
                // the progress popup without a reward line.
                switch (reward)
                {
                    case "coin":
                        _stage.addVillageCoins(rewardCount, Platform.AddCoinsChannel.BYNOTICEREWARD);
                        str += "\n" + string.Format(logic.Text.coin, rewardCount.ToString("N0"));
                        break;
                    case "diamond":
                        _stage.addDiamonds(rewardCount, Platform.AddDiamondsChannel.BYNOTICEREWARD, 0, string.Empty);
                        str += "\n" + string.Format(logic.Text.diamond, rewardCount.ToString("N0"));
                        break;
                }

                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.GOOD,
                                                            null, str);
            }
        }

        /// <summary>
        /// Opens the daily stage rank popup unless the "stopDSR" setting is 1, the game is a
        /// tutorial, or the stage is neither Normal nor Event.
        /// </summary>
        private void showDailyStageRank()
        {
            if (PlayerData.getSettings("stopDSR") == 1) return;

            if (_stage.Game.IsTutorial) return;

            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Normal &&
                stage.chapter.gameType != PortalToGame.Chapter.GameType.Event) return;

            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal)
            {
                AnalyticsData.AppItselfLogData appItselfLogData = AnalyticsData.getAppItselfLogData();
                string maxStageFullIndexText = appItselfLogData.maxStageFullIndex;
                if (string.IsNullOrEmpty(maxStageFullIndexText)) maxStageFullIndexText = "0";
                int maxStageFullIndex;
                if (!int.TryParse(maxStageFullIndexText, out maxStageFullIndex))
                    maxStageFullIndex = -1;
                // The current chapter's last possible index: chapter index 2 gives 399. The popup
                // is skipped when the saved maximum is higher, so replays of older chapters show
                // no rank. An unparsable maximum becomes -1 and never skips.
                int curStageFullIndex = (stage.chapter.index + 1) * 100 + 99;
                if (curStageFullIndex < maxStageFullIndex) return;
            }

            // The stage key is chapter id followed directly by stage id, with no separator.
            string stageID = stage.chapter.id + stage.id;
            _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYSTAGERANK, 0, null, stageID);
        }

        private void showDailyContestRank()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Contest) return;

            string gradeTimestamp = PlayerData.getDailyContest("gradeTS");
            // The literal "(null)" is how a missing grade timestamp is stored, so the popup opens
            // only when one exists.
            if (gradeTimestamp != "(null)")
            {
                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTESTRANK, 0, null, gradeTimestamp);
            }
        }

        private void updateDailyContestInfo(float dt)
        {
            // every sec

            _secUpdateDailyContestInfo += dt;
            // Leftover time beyond one second is dropped when the counter resets, so refreshes
            // happen at most once per second of accumulated dt.
            if (_secUpdateDailyContestInfo < 1.0f) return;
            _secUpdateDailyContestInfo = 0f;

            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Contest) return;

            string timeLeftText;
            long secLeft = DailyContestCache.Instance().secLeft();
            int secLeftInt = (int)secLeft;
            // For example, 125 seconds left shows "02:05"; below one second, the contest-end text
            // is shown.
            if (secLeft >= 1)
                timeLeftText = string.Format("{0:D2}:{1:D2}", secLeftInt / 60, secLeftInt % 60);
            else
                timeLeftText = logic.Text.dailyContestEnd;
            ContestInfoTime.text = timeLeftText;

            string ts = PlayerData.getDailyContest("gradeTS");
            if (ts != "(null)")
            {
                // A rank of 0 shows "--". Ranks below 1000 are shown as an ordinal. From 1000 up,
                // the rank is divided by 1000 and clamped to 1–99 for a percent label, so 1500
                // shows 1 and 250000 shows 99.
                int ordinal = PlayerData.getDailyContestEachValue(ts, "myRank");
                if (ordinal == 0)
                {
                    ContestInfoRankPercent.text = "--";
                    ContestInfoRankOrdinal.text = null;
                }
                else if (ordinal < 1000)
                {
                    ContestInfoRankPercent.text = null;
                    ContestInfoRankOrdinal.text = string.Format(logic.Text.dailyContestOrdinalRank, ordinal);
                }
                else
                {
                    int rankPercents = ordinal / 1000;
                    rankPercents = Mathf.Clamp(rankPercents, 1, 99);
                    ContestInfoRankPercent.text = string.Format(logic.Text.dailyContestPercentRank, rankPercents);
                    ContestInfoRankOrdinal.text = null;
                }
            }

            // Compares this run with the stored first-place and 30% entries and shows the gap to
            // the closest one not yet reached.
            if (ts != "(null)")
            {
                int s30pValue = PlayerData.getDailyContestEachValue(ts, "30pValue");
                int s1stElapsedSeq = PlayerData.getDailyContestEachValue(ts, "1stElapsedSeq");
                int s1stPoints = PlayerData.getDailyContestEachValue(ts, "1stPoints");
                if (stage.type == "time")
                {
                    int curElapsedMs = _stage.Game.getElapsedMS();
                    // The stored first-place value is a count of fixed steps: multiplying by
                    // Common.fixedDeltaTime gives seconds, and times 100, truncated, gives the
                    // value compared with getElapsedMS.
                    float s1stElapsedSec = s1stElapsedSeq * Common.fixedDeltaTime;
                    int s1stLogicSec100 = (int)(s1stElapsedSec * 100f);
                    float s30pElapsedSec = s30pValue * Common.fixedDeltaTime;
                    int s30pLogicSec100 = (int)(s30pElapsedSec * 100f);

                    // Without a first-place record, or when this run is at least as fast, the
                    // bubble is hidden. Otherwise the gap to first place is shown when within the
                    // 30% mark or when no 30% value exists, and else the gap to the 30% mark.
                    if (s1stElapsedSeq == 0 || curElapsedMs <= s1stLogicSec100)
                    {
                        BubbleImg.enabled = false;
                        Complete.LackText.text = string.Empty;
                    }
                    else if (s30pValue == 0 || curElapsedMs <= s30pLogicSec100)
                    {
                        BubbleImg.enabled = true;
                        // The gap is split by 100 for display; for example, 1234 gives 12 and 34.
                        int lackMS = curElapsedMs - s1stLogicSec100;
                        Complete.LackText.text = string.Format(logic.Text.dailyContestCompleteLackTimeDesc_1st,
                                                               lackMS / 100,
                                                               lackMS % 100);
                    }
                    else
                    {
                        BubbleImg.enabled = true;
                        int lackMS = curElapsedMs - s30pLogicSec100;
                        Complete.LackText.text = string.Format(logic.Text.dailyContestCompleteLackTimeDesc_30p,
                                                               lackMS / 100,
                                                               lackMS % 100);
                    }
                }
                else
                {
                    int curPoints = _stage.Game.Goal.getCurrentLogicCount();
                    int s1stLogicPoints = s1stPoints;
                    // The 30% value is stored as Common.maxRankValue minus the points, so it is
                    // subtracted back here before comparing.
                    int s30pLogicPoints = Common.maxRankValue - s30pValue;
                    // Reaching first-place points, or having no record, shows plain points.
                    // Otherwise the points are shown against the first-place target when within
                    // the 30% mark or when no 30% value exists, and else against the 30% target.
                    if (s1stPoints == 0 || curPoints >= s1stLogicPoints)
                    {
                        BubbleImg.enabled = false;
                        LackText.text = "";
                        ResultText.text = string.Format("{0}", curPoints);
                    }
                    else if (s30pValue == 0 || curPoints >= s30pLogicPoints)
                    {
                        BubbleImg.enabled = true;
                        int lackCount = s1stLogicPoints - curPoints;
                        Complete.LackText.text = string.Format(logic.Text.dailyContestCompleteLackDesc_1st, lackCount);
                        string midMark = "/";
                        ResultText.text = string.Format("{0}{1}{2}", curPoints, midMark, s1stLogicPoints);
                    }
                    else
                    {
                        BubbleImg.enabled = true;
                        int lackCount = s30pLogicPoints - curPoints;
                        LackText.text = string.Format(logic.Text.dailyContestCompleteLackDesc_30p, lackCount);
                        string midMark = "/";
                        ResultText.text = string.Format("{0}{1}{2}", curPoints, midMark, s30pLogicPoints);
                    }
                }
            }
        }
    }
}
