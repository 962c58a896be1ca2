/*
 * Runs the rules of one stage round. It tracks score, coins, distance, life, timer and
 * collections, drives a Goal, and writes results to player data and analytics. setupStage stores
 * the stage and registers handlers for the COMPLETE, GAMEOVER, RESTART and END states. resetStage
 * then builds the per-round helpers: boosts, shops, goal, time limit, weapons and recorded rival
 * heroes. update is called on each fixed tick with a sequence number; tick 1 enters RUN, and every
 * tick advances boosts, goal and timer. The ending paths (retry, exit, game over, completion) bank
 * results, and a shared flag keeps it to one end-of-stage analytics event per round.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using misc;
using Math = System.Math;
using logic.level;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace logic
{
    public class Game
    {
        // for OtherHeroManager
        public static float MyHeroPosX;
        public static float OtherHeroPosX;
        public static bool SomeoneFinished;

        /// <summary>
        /// Root resource folders for recorded rival-hero play data; setupOtherHeroes switches to
        /// the test folder when Settings.stageTest is set.
        /// </summary>
        private static string PLAYDATAFOLDER = "playdata/scenario/";
        private static string TESTPLAYDATAFOLDER = "playdata/test/";
        // inner implementation
        private Stage _stage;
        /// <summary>
        /// Tick number last passed to update; onEnd writes it to the recorder as the final empty
        /// entry.
        /// </summary>
        private uint _seq;
        private bool _isFollowingStage = false;
        private bool _isRestartedGame = false;
        /// <summary>
        /// Continues used in this run. It is reset only for a stage that is not a following stage,
        /// and it indexes the diamond cost row in isPossibleToContinue.
        /// </summary>
        private int _continueCount = 0;
        /// <summary>
        /// Time limit on the same scale as getElapsedMS, or -1 when the goal is not a time goal.
        /// </summary>
        private int _timeLimitMS;
        private bool _timerOn;
        /// <summary>
        /// Ticks counted while the timer is on during RUN. They are the basis for elapsed time, the
        /// completion record and the rank values.
        /// </summary>
        private uint _timerSeq;
        // stage result
        private int _score;
        /// <summary>
        /// Coins still to be banked: saveMidResult moves them to the village and zeroes them, and
        /// subCoins spends from them.
        /// </summary>
        private ObscuredInt _coins;
        /// <summary>
        /// Every coin gained this round; nothing shown here lowers it.
        /// </summary>
        private ObscuredInt _gameCoins;
        private int _distance;
        /// <summary>
        /// Highest distance reported so far by updateCurrentStageDistance, used to turn absolute
        /// distances into increments.
        /// </summary>
        private int _prevDist;
        // hero status
        private int _life;
        private int _maxLife;
        /// <summary>
        /// Per-name tallies that saveCollected adds into player data.
        /// </summary>
        private Dictionary<string, int> _collectedItems = new Dictionary<string, int>();
        private Dictionary<string, int> _collectedMonsters = new Dictionary<string, int>();
        // stage status
        private Floor _spawnLane;
        /// <summary>
        /// Stage length in distance units. setupLimitTime reads it during resetStage, so it must
        /// already hold this stage's length then; getNormalizedDistValue divides by it.
        /// </summary>
        private int _stageLength;
        private int _roundCount;
        // change notification
        public delegate void FuncChanged(int value);
        /// <summary>
        /// Listeners are cleared in reset and called with the new value after each change to life,
        /// coins, distance or score.
        /// </summary>
        public ChangeNotifier LifeChange = new ChangeNotifier();
        public ChangeNotifier CoinsChange = new ChangeNotifier();
        public ChangeNotifier DistChange = new ChangeNotifier();
        public ChangeNotifier ScoreChange = new ChangeNotifier();
        // analytics
        private bool _alreadySetAnalyticsEndStage;
        // boosts, and shop
        private Boosts _boosts;
        private InterstageShop _interstageShop;
        private BoostShop _boostShop;
        // goal
        private Goal _goal;
        // description
        private string _title;
        private string _description;
        // tutorial
        private bool _isTutorial;
        // const
        public static readonly int maxDistValue = 10000;
        // constructor
        public Game()
        {
            // no op
        }
        /// <summary>
        /// Must run before resetStage and update: it sets the stage that every other method uses
        /// and registers the state handlers. Analytics then records either a restart or a fresh
        /// start.
        /// </summary>
        public void setupStage(Stage stage, bool isFollowingStage, bool isRestartedGame)
        {
            _stage = stage;
            _isFollowingStage = isFollowingStage;
            _isRestartedGame = isRestartedGame;
            // reset clears the old listeners before the handlers for this stage's state controller
            // are registered.
            reset();
            if (isRestartedGame)
                AnalyticsData.restartStage(PortalToGame.CurrentStage);
            else
                AnalyticsData.startStage(PortalToGame.CurrentStage);
        }
        /// <summary>
        /// Called once per fixed tick; seq 1 is the first tick.
        /// </summary>
        public void update(uint seq)
        {
            _seq = seq;

            if (seq == 1)
            {
                onStart();
            }

            _boosts.update(seq);
            _goal.update(seq);
            updateTimer();
        }

        /// <summary>
        /// Starts a round from the stage config. For a fresh run, life becomes the larger of the
        /// stored hearts and the start life, and then the stored hearts drop back to the start
        /// life, so a heart carried over by onEnd is spent once. Example: stored 4 with start 3
        /// gives life 4 and stores 3.
        /// </summary>
        public void resetStage(StageConfig config)
        {
            _seq = 0;
            // A following stage keeps score and life from the previous stage; its coins, time,
            // distance and collections were banked and saved when that stage completed, so they
            // restart with the per-round state below.
            if (!_isFollowingStage)
            {
                _score = 0;
                _roundCount = 0;
                _continueCount = 0;
                _maxLife = Common.heroMaxLife;
                _life = Math.Max(PlayerData.getHearts(), Common.heroStartLife);
                PlayerData.setHearts(Common.heroStartLife);
            }
            _timerSeq = 0;
            _coins = 0;
            _gameCoins = 0;
            _distance = 0;
            _alreadySetAnalyticsEndStage = false;
            _collectedItems = new Dictionary<string, int>();
            _collectedMonsters = new Dictionary<string, int>();
            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            // The recorder gets this stage and the config hash before any of the round's data is
            // written.
            Stage.CurrentRecorder.setInitialInfo(stage, config.hash);

            _prevDist = 0;
            // Increments after the fresh-run reset to 0, so the first round is 1 and each
            // following stage adds one.
            _roundCount++;
            _boosts = new Boosts(_stage);
            _interstageShop = new InterstageShop(_stage, config.shopBoosts);
            _boostShop = new BoostShop(_stage);
            // The goal must exist before setupLimitTime, which reads its config. Its constructor
            // counts the condition thresholds from the stage's entities.
            _goal = new Goal(config.goal, _stage);
            setupLimitTime();
            _description = config.description;
            _title = config.title;

            setupWeapons();
            _stage.Hero.actStart();
            // Runs last because a completed rival record can replace _timeLimitMS and shift the
            // goal thresholds that were just set.
            setupOtherHeroes(config);
        }

        /// <summary>
        /// Retry banks the round's partial result, then reports a retry end unless an end event
        /// already went out this round.
        /// </summary>
        public void restartByUser()
        {
            saveMidResult();
            if (!_alreadySetAnalyticsEndStage)
            {
                AnalyticsData.endStage(PortalToGame.CurrentStage, AnalyticsData.EndStageType.retry, getNormalizedDistValue(), _distance, _stage.Game.Goal.getCurrentCount());
                _alreadySetAnalyticsEndStage = true;
            }
        }

        /// <summary>
        /// Exit works like retry but reports an exit end type.
        /// </summary>
        public void endByUser()
        {
            saveMidResult();
            if (!_alreadySetAnalyticsEndStage)
            {
                AnalyticsData.endStage(PortalToGame.CurrentStage, AnalyticsData.EndStageType.exit, getNormalizedDistValue(), _distance, _stage.Game.Goal.getCurrentCount());
                _alreadySetAnalyticsEndStage = true;
            }
        }

        /// <summary>
        /// Spends one heart and starts running. Contests draw from the blue heart count and other
        /// stages from play hearts, each floored at zero. The state then moves to RUN, the hero and
        /// the recorded rivals resume, and the boost shop's buy is applied.
        /// </summary>
        public void startRunAfterConsumingOneHeart()
        {
            // Starts the gameplay recording that onEnd stops.
            EveryplayManager.startRecording();

            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                int blueHeartCount = PlayerData.getBlueHeart("Count");
                blueHeartCount = Math.Max(0, blueHeartCount - 1);
                PlayerData.setBlueHeart("Count", blueHeartCount);
            }
            else
            {
                int heartsCount = PlayerData.getPlayHeartsCount();
                heartsCount = Math.Max(0, heartsCount - 1);
                PlayerData.setPlayHeartsCount(heartsCount);
                AnalyticsData.useHeartInStage();
            }
            _stage.Hero.resumeRecordBeforeRun();
            _stage.StateController.transit(Stage.State.RUN);
            _stage.Hero.run();
            _stage.OtherHeroManager.resumeRecordedPlay();

            _boostShop.buy();
        }

        // change operation & static getter
        public bool IsFollowingStage { get { return _isFollowingStage; } }
        public bool IsRestartedGame { get { return _isRestartedGame; } }

        // function for hero life management
        public bool isLifeMax()
        {
            // True only at exactly the maximum; addLife caps life there.
            if (_life == _maxLife)
                return true;
            return false;
        }

        public void addLife(int i)
        {
            // Capped at _maxLife; listeners are called with the value even when the cap leaves it
            // unchanged.
            _life = Math.Min(_maxLife, _life + i);
            LifeChange.call(_life);
        }

        public void subLife(int i)
        {
            // Floors life at zero instead of going negative; e.g. life 2 with damage 3 gives 0.
            if (i > _life)
                _life = 0;
            else
                _life -= i;

            LifeChange.call(_life);
        }

        // access operation & static getter
        public int getElapsedMS()
        {
            // Elapsed time is ticks times the fixed step in seconds, scaled by 100. With a 0.02
            // step, 500 ticks give 10 s and a result of 1000. _timeLimitMS, the goal's time
            // thresholds and rival records are compared on this same scale.
            float elapsedSec = _timerSeq * Common.fixedDeltaTime;

            return (int)(elapsedSec * 100);
        }

        public int getRemainedMS()
        {
            // Clamped at zero once the limit has passed. With no limit (-1) this is always 0, and
            // updateTimer calls it only when a limit is set.
            int remainedMS = _timeLimitMS - getElapsedMS();
            if (remainedMS < 0)
                remainedMS = 0;
            return remainedMS;
        }

        public void startTimer()
        {
            _timerOn = true;
        }

        public void stopTimer()
        {
            _timerOn = false;
        }

        public int Life { get { return _life; } }
        public int MaxLife { get { return _maxLife; } }
        public int Score { get { return _score; } }
        public int Coins { get { return _coins; } }
        public int GameCoins { get { return _gameCoins; } }
        public int Distance { get { return _distance; } }
        public int RoundCount { get { return _roundCount; } }
        public Floor SpawnLane { get { return _spawnLane; } set { _spawnLane = value; } }
        public int StageLength { get { return _stageLength; } set { _stageLength = value; } }
        public bool IsTutorial { get { return _isTutorial; } set { _isTutorial = value; } }

        /// <summary>
        /// Picks the diamond cost row by chapter index, clamped to the last row; the row's length
        /// is the continue limit. A continue needs a Normal chapter and fewer continues than that
        /// limit. The cost is then the row entry at the current continue count, otherwise 0.
        /// Example: chapter index 7 with 5 rows uses row 4.
        /// </summary>
        public bool isPossibleToContinue(out int maxContinueCount, out int continueCount, out int diaCost)
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            int index = Mathf.Min(stage.chapter.index, Common.DiaCostsForContinue.Length - 1);
            ObscuredInt[] costArray = Common.DiaCostsForContinue[index];
            maxContinueCount = costArray.Length;
            bool isPossible = (_continueCount < maxContinueCount) && (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal);
            diaCost = isPossible ? (int)costArray[_continueCount] : 0;
            continueCount = _continueCount;
            return isPossible;
        }
        public bool continueGame()
        {
            // Only counts the continue for the next cost lookup; the result is false in every
            // case.
            _continueCount++;
            return false;
        }
        public float getRespawnRestSec()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            // Tutorial and coin stages give the hero a rest after respawn; other stages wait only
            // one fixed tick.
            if (_isTutorial || stage.type == "coin")
                return Common.heroRestAfterRespawnSec;
            return Common.fixedDeltaTime;
        }
        public bool needRespawnSpeedUp()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            // The respawn speed-up applies to every stage except tutorial and coin stages.
            if (_isTutorial || stage.type == "coin")
                return false;
            return true;
        }
        public void gainScore(int i)
        {
            _score += i;
            ScoreChange.call(_score);
        }
        public void gainCoins(int i)
        {
            // Each coin also adds ScoreForOneCoin to the score and raises both the bankable count
            // and the round-total count.
            gainScore(i * Common.ScoreForOneCoin);
            _coins += i;
            CoinsChange.call(_coins);
            _gameCoins+=i;
        }
        public bool subCoins(int i)
        {
            // Refuses without any change when the bankable coins are short; spending never touches
            // the round total.
            if (i > _coins)
                return false;
            _coins -= i;
            CoinsChange.call(_coins);
            return true;
        }
        public void killMonster(string monsterName)
        {
            // A kill adds score, counts toward a monster goal and goes into the monster tally.
            gainScore(Common.ScoreForOneMonster);
            Goal.killMonster(monsterName);
            collectMonster(monsterName, 1);
        }
        public void updateCurrentStageDistance(int dist)
        {
            // Converts absolute distance into gains, where only forward moves past the last
            // recorded distance count. A backward value returns without moving _prevDist, so 100,
            // then 90, then 105 adds 5, not 15.
            if (_prevDist != dist)
            {
                int increment;
                if (_prevDist < dist)
                    increment = dist - _prevDist;
                else
                    return;
                _prevDist = dist;
                gainScore(increment * Common.ScoreForOneDist);
                _distance += increment;
                DistChange.call(_distance);
            }
        }
        public int getHighScore()
        {
            int highScore = PlayerData.getHighscore();
            // The stored high score, raised to at least Common.minimumHighScore.
            highScore = Math.Max(Common.minimumHighScore, highScore);
            return highScore;
        }
        public void collectItem(string name, int count)
        {
            int cnt;
            // TryGetValue leaves cnt at 0 for a new name, so the first add starts from zero.
            _collectedItems.TryGetValue(name, out cnt);
            _collectedItems[name] = cnt + count;
        }
        public void collectMonster(string name, int count)
        {
            int cnt;
            _collectedMonsters.TryGetValue(name, out cnt);
            _collectedMonsters[name] = cnt + count;
        }
        public Boosts boosts
        {
            get
            {
                return _boosts;
            }
        }
        public InterstageShop interstageShop
        {
            get
            {
                return _interstageShop;
            }
        }
        public BoostShop boostShop
        {
            get
            {
                return _boostShop;
            }
        }
        public Goal Goal
        {
            get
            {
                return _goal;
            }
        }
        public string title
        {
            get
            {
                return _title;
            }
        }
        public string description
        {
            get
            {
                return _description;
            }
        }
        public int timeLimitMS
        {
            get
            {
                return _timeLimitMS;
            }
        }
        public bool isTimerOn
        {
            get
            {
                return _timerOn;
            }
        }
        // inner implementation
        private void reset()
        {
            // Drops the listeners from any earlier round, so only ones added after this setup are
            // called.
            LifeChange.clear();
            CoinsChange.clear();
            DistChange.clear();
            ScoreChange.clear();

            // RESTART and END both run onEnd. onGameOver moves to RESTART after saving, so a game
            // over also reaches onEnd.
            _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.COMPLETE, onComplete);
            _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.GAMEOVER, onGameOver);
            _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.RESTART, onEnd);
            _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.END, onEnd);
        }

        private void updateTimer()
        {
            // Time passes only while running and unpaused.
            if (_stage.StateController.CurrentState != Stage.State.RUN)
                return;
            if (_stage.IsPaused)
                return;

            // 1. check contest time over
            checkContestOver();

            // 2. update ui countdown
            if (_timeLimitMS != -1)
                _goal.notifyRemainedTime(getRemainedMS());

            // 3. update timerSeq
            if (!_timerOn)
                return;
            _timerSeq++;
        }

        private void onStart()
        {
            // Discards input until the input manager is reset, so input held from before the run
            // is dropped.
            _stage.StateController.transit(Stage.State.RUN);
            _stage.InputManager.cancelAllInputUntilReset();
        }

        private void onComplete()
        {
            // Completion stores the full result, then reports analytics once. The end type is the
            // goal grade offset by 3 into the end-type enum, and the distance is given as the full
            // maxDistValue.
            saveCompleteResult();
            if (!_alreadySetAnalyticsEndStage)
            {
                int grade = _stage.Game.Goal.getGrade();
                AnalyticsData.endStage(PortalToGame.CurrentStage, (AnalyticsData.EndStageType)(3 + grade), maxDistValue, _distance, _stage.Game.Goal.getCurrentCount());
                _alreadySetAnalyticsEndStage = true;
            }
        }

        private void onGameOver()
        {
            // Game over puts the stored hearts back to the start life before banking the partial
            // result.
            PlayerData.setHearts(Common.heroStartLife);
            saveMidResult();
            if (!_alreadySetAnalyticsEndStage)
            {
                AnalyticsData.endStage(PortalToGame.CurrentStage, AnalyticsData.EndStageType.die, getNormalizedDistValue(), _distance, _stage.Game.Goal.getCurrentCount());
                _alreadySetAnalyticsEndStage = true;
            }
            _stage.StateController.transit(Stage.State.RESTART);
        }

        private void onEnd()
        {
            // Closes the recording with an empty entry at the last tick when a recorder exists.
            if (Stage.CurrentRecorder != null)
                Stage.CurrentRecorder.addEmptyData(_seq);
            EveryplayManager.stopRecording();
            // Carries life minus one into the stored hearts, never below the start life. With
            // start 3, life 5 stores 4 and life 3 stores 3; resetStage reads this back on the next
            // fresh run.
            int heartAfterEnd = Math.Max(Common.heroStartLife, _life - 1);
            PlayerData.setHearts(heartAfterEnd);
        }

        private int getNormalizedDistValue()
        {
            // Scales distance to 0..maxDistValue of the stage length: 250 of 1000 gives 2500, and
            // an overshoot past the length clamps to 10000.
            int value = Mathf.FloorToInt((float)maxDistValue * _distance / _stageLength);
            value = Mathf.Clamp(value, 0, maxDistValue);
            return value;
        }

        private void saveMidResult()
        {
            // Banks the unspent coins to the village and zeroes them, so a later save in the same
            // round cannot bank them twice.
            _stage.addVillageCoins(_coins, Platform.AddCoinsChannel.BYPLAY);
            _coins = 0;
            int distValue = getNormalizedDistValue();
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            // Dist keeps the best normalized distance, while PrevDist always takes the latest one,
            // even if it is worse.
            int prevDist = PlayerData.getStageValue(stage.chapter.id, stage.id, "Dist");
            if (distValue > prevDist)
                PlayerData.setStageValue(stage.chapter.id, stage.id, "Dist", distValue);
            PlayerData.setStageValue(stage.chapter.id, stage.id, "PrevDist", distValue);
            saveCollected();
        }
        private void saveCompleteResult()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            // A completed stage records full distance under both keys.
            PlayerData.setStageValue(stage.chapter.id, stage.id, "Dist", maxDistValue);
            PlayerData.setStageValue(stage.chapter.id, stage.id, "PrevDist", maxDistValue);

            int stageScore = _stage.Game.Goal.getGrade();
            int prevStageScore = PlayerData.getStageValue(stage.chapter.id, stage.id, "BestGrade");
            // Stars are credited only for a grade above the stored best; e.g. best 1 with grade 3
            // stores 3 and reports 2 stars earned.
            if (prevStageScore < stageScore)
            {
                PlayerData.setStageValue(stage.chapter.id, stage.id, "BestGrade", stageScore);
                AnalyticsManager.newResourceEventEarnStars(stage.chapter.id, stageScore - prevStageScore);
            }
            Stage.CurrentRecorder.setCompleteResult(Goal.getCurrentLogicCount(), (int)_timerSeq);
            EveryplayManager.setMetadata("success", 1);
            EveryplayManager.setMetadata("stars", stageScore);

            saveCollected();
            // Rank values are sent after the collections are saved; each sender returns early for
            // stage kinds it does not cover.
            putDailyRankValue();
            putContestRankValue();
        }

        private void setupWeapons()
        {
            // sword
            Sword sword = new Sword(_stage);
            sword.setup(1000, Common.swordReach, 1, 0f);
            _stage.Pet.addWeapon(sword);
        }

        private void setupLimitTime()
        {
            StageConfig.Goal goalConfig = _goal.getGoal();
            // Only time goals get a limit; -1 marks the others, and updateTimer then skips the
            // countdown.
            if (goalConfig.type != "time")
            {
                _timeLimitMS = -1;
                return;
            }
            // The goal's extra time is added unchanged to the base time.
            int additionalSec = goalConfig.limitTimeMS;
            
            // The base time is the path from start position to goal position divided by 8, in
            // seconds, then scaled by 100 and plus one. A path of 800 gives 100 s and 10001 before
            // the extra time is added.
            int dist = _stageLength + Common.heroGoalPos - Common.heroStartPos;
            float baseTimeSec = dist / 8f;
            _timeLimitMS = (int)(baseTimeSec * 100 + 1f) + additionalSec;
        }
        private void saveCollected()
        {
            foreach (KeyValuePair<string, int> item in _collectedItems)
            {
                PlayerData.addCollectedItems(item.Key, item.Value);
            }
            foreach (KeyValuePair<string, int> monster in _collectedMonsters)
            {
                PlayerData.addCollectedMonsters(monster.Key, monster.Value);
            }
            // Cleared once saved, so a second save in the same run can't add them again.
            _collectedItems.Clear();
            _collectedMonsters.Clear();
        }
        // checking Contest Over as time over
        private void checkContestOver()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Contest)
                return;

            // Only contests can end on the contest clock. Once no seconds remain, a confirm popup
            // is shown; confirming plays a click and exits the game.
            long secLeft = DailyContestCache.Instance().secLeft();
            if (secLeft <= 0)
            {
                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 13, 
                    () =>
                    {
                        SoundManager.Instance().play(SoundManager.Instance().soundClick);
                        ManagerScript.This.exitGame();
                        return;
                    },
                    Text.dailyContestOverInStage
                );
            }
        }
        /// <summary>
        /// Sends a daily rank entry for main chapters and events, unless the player opted out or
        /// this is a tutorial.
        /// </summary>
        private void putDailyRankValue()
        {
            // 1. do not put if option is denied
            if (PlayerData.getSettings("stopDSR") == 1)
                return;

            // 2. do not put in tutorial
            if (IsTutorial)
                return;

            // 3. only main chapter & events are calculated
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Normal && stage.chapter.gameType != PortalToGame.Chapter.GameType.Event)
                return;

            // 4. for only main chapter, put progress
            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal)
            {
                AnalyticsData.AppItselfLogData appItselfLogData = AnalyticsData.getAppItselfLogData();
                string maxStageFullIndex = appItselfLogData.maxStageFullIndex;
                if (string.IsNullOrEmpty(maxStageFullIndex))
                    maxStageFullIndex = "0";
                int maxStageReached;
                if (!int.TryParse(maxStageFullIndex, out maxStageReached))
                    maxStageReached = -1;
                // Main-chapter entries are sent only while this chapter has not been passed. The
                // chapter's highest full index is (index + 1) * 100 + 99, so index 2 gives 399,
                // and a stored maximum of 401 skips the send. An empty maximum reads as 0 and an
                // unparsable one as -1, so neither skips.
                int thisStageFullIndex = (stage.chapter.index + 1) * 100 + (99);
                if (thisStageFullIndex < maxStageReached)
                    return;
            }

            // 5. put rank value
            string dailyStageId = stage.chapter.id + stage.id;
            int pointCount = Goal.getCurrentLogicCount();
            int elapsedSeq = (int)_timerSeq;
            int rankValue;
            // Time stages rank by ticks taken; other stages by maxRankValue minus points, so more
            // points give a smaller value.
            if (stage.type == "time")
                rankValue = elapsedSeq;
            else
                rankValue = Common.maxRankValue - pointCount;
            Networks.Instance().putDailyRankValue(dailyStageId, stage.type, rankValue, pointCount, elapsedSeq, onPutDailyRankValue);
        }
        /// <summary>
        /// Callback of the put: requests the top 10 daily ranks for the same chapter-plus-stage id.
        /// </summary>
        static void onPutDailyRankValue(string text)
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            string dailyStageId = stage.chapter.id + stage.id;
            Networks.Instance().getDailyRank(dailyStageId, 10, onGetDailyRank);
        }
        static void onGetDailyRank(string stageName)
        {
            // Returns unless the game scene is still showing a stage in the COMPLETE state.
            ManagerScript manager = ManagerScript.This;
            if (manager.CurrentScene != ManagerScript.Scene.GAME)
                return;
            Platform platform = manager.CurrentPlatform;
            Stage stage = platform as Stage;
            if (stage == null)
                return;
            if (stage.StateController.CurrentState != Stage.State.COMPLETE)
                return;
        }
        /// <summary>
        /// Contests build their rank value the same way as daily stages but send it through the
        /// contest cache.
        /// </summary>
        private void putContestRankValue()
        {
            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            if (stage.chapter.gameType != PortalToGame.Chapter.GameType.Contest)
                return;
            int pointCount = Goal.getCurrentLogicCount();
            int elapsedSeq = (int)_timerSeq;
            int rankValue;
            if (stage.type == "time")
                rankValue = elapsedSeq;
            else
                rankValue = Common.maxRankValue - pointCount;
            DailyContestCache.Instance().putRankValue(stage.type, rankValue, pointCount, elapsedSeq);
        }
        /// <summary>
        /// Loads a recorded run to race against when the goal lists rival hero types.
        /// </summary>
        private void setupOtherHeroes(StageConfig config)
        {
            if (config.goal.otherHeroes.Count == 0)
                return;

            string playdataFolder = PLAYDATAFOLDER;
            if (Settings.stageTest)
                playdataFolder = TESTPLAYDATAFOLDER;

            PortalToGame.Stage stage = PortalToGame.CurrentStage;
            TextAsset asset = null;
            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal)
            {
                // Normal stages load W<chapter+1>S<stage+1>_0 from the play data folder; e.g.
                // chapter index 0 with stage index 2 gives W1S3_0.
                string worldFolder = "W" + (stage.chapter.index + 1).ToString();
                string stageFolder = "S" + (stage.index + 1).ToString();
                string resPath = playdataFolder + worldFolder + stageFolder + "_0";
                asset = Resources.Load(resPath) as TextAsset;
            }
            else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event || stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                // Event and contest play data comes from the stage's asset bundle when it has one,
                // otherwise from Resources next to the stage file.
                if (stage.assetBundle != null)
                {
                    asset = stage.assetBundle.LoadAsset<TextAsset>("Assets/Resources/" + stage.stageFile + "/playdata.json");
                }
                else
                {
                    // Drops the last six characters of the stage file path; a path shorter than
                    // six characters throws.
                    string resPath = stage.stageFile.Remove(stage.stageFile.Length - 6, 6);
                    resPath += "/playdata";
                    asset = Resources.Load(resPath) as TextAsset;
                }
            }

            if (asset == null)
                return;

            HeroRecorder recorder = new HeroRecorder();
            recorder.fromJson(asset.ToString());
            // The record is used only if it matches this stage's index and type, plus the world
            // index for normal and event stages and the chapter-plus-stage title for events.
            // Contests check nothing further.
            if (recorder.metaInfo.stageIndex != stage.index)
                return;
            if (recorder.metaInfo.type != stage.type)
                return;

            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Normal)
            {
                if (recorder.metaInfo.worldIndex != stage.chapter.index)
                    return;
            }
            else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event)
            {
                if (recorder.metaInfo.worldIndex != stage.chapter.index)
                    return;
                string eventTitle = stage.chapter.id + stage.id;
                if (recorder.metaInfo.eventTitle != eventTitle)
                    return;
            }
            else if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
            }

            if (recorder.metaInfo.complete)
            {
                // fix goal if basis record is success
                if (stage.type == "time")
                {
                    // The time limit becomes the rival's recorded time on the getElapsedMS scale
                    // plus the last condition's count.
                    List<StageConfig.Goal.Condition> conditions = Goal.getGoal().conditions;
                    int timeSecPresent = conditions[conditions.Count - 1].count;
                    float timeSec = recorder.metaInfo.elapsedSeq * Common.fixedDeltaTime;
                    _timeLimitMS = (int)(timeSec * 100f) + timeSecPresent;
                }
                else if (stage.type == "item" || stage.type == "monster")
                {
                    List<StageConfig.Goal.Condition> conditions = Goal.getGoal().conditions;
                    int currentCount = conditions[conditions.Count - 1].count;
                    // Shifts every threshold by the gap between the rival's points and the top
                    // threshold, so the top equals the rival's points: 10, 20, 30 with 35 points
                    // become 15, 25, 35.
                    int diff = recorder.metaInfo.points - currentCount;
                    for (int i = 0; i < conditions.Count; ++i)
                    {
                        conditions[i].count += diff;
                    }
                }
            }
            // decide the other hero
            BaseHero.HeroType otherHeroType = BaseHero.HeroType.DT;
            string otherHeroGoal = config.goal.type;
            // The rival is the first listed hero type that differs from the player's hero; if all
            // of them match, it stays DT.
            for (int i = 0; i < config.goal.otherHeroes.Count; i++)
            {
                BaseHero.HeroType heroType = config.goal.otherHeroes[i];
                if ((int)heroType == PlayerData.getHero())
                    continue;
                otherHeroType = heroType;
                break;
            }
            OtherHero hero = _stage.OtherHeroManager.addHero(otherHeroGoal, otherHeroType, Vector3.zero, recorder);
            if (hero != null)
            {
                // The ready chat is set only when the config gives one.
                if (config.goal.startBubbleChat != string.Empty)
                    hero.setReadyChat(config.goal.startBubbleChat);
                hero.actStart();
            }
        }

        private void saveCurrentRecord()
        {
            // Writes the current recording as JSON under the persistent data folder. Folders are
            // named by index for normal stages and by id for events and contests.
            if (Stage.CurrentRecorder == null)
                return;

            // 1. generate file path
            PortalToGame.Stage stage = PortalToGame.CurrentStage;

            string chapterFolder = "W" + (stage.chapter.index + 1);
            string stageFolder = "S" + (stage.index + 1);
            if (stage.chapter.gameType == PortalToGame.Chapter.GameType.Event || stage.chapter.gameType == PortalToGame.Chapter.GameType.Contest)
            {
                chapterFolder = stage.chapter.id;
                stageFolder = stage.id;
            }

            // File names carry a timestamp to the second; if that file already exists, nothing is
            // written.
            string fileName = Application.persistentDataPath
                + "/SBR/Record/"
                + chapterFolder + "/" + stageFolder + "/"
                + chapterFolder + stageFolder + "_"
                + DateTime.Now.ToString("yyMMdd_HHmmss") + ".json";
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            if (File.Exists(fileName))
                return;

            // 2. write file
            Debug.Log(string.Format("Write {0}", fileName));
            File.WriteAllText(fileName, Stage.CurrentRecorder.toJson());
        }
    }
}
