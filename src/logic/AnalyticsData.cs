/*
 * Keeps gameplay analytics counters in Unity PlayerPrefs, under string keys grouped into lifetime
 * app totals, the current focus session and the current stage record. Callers report events such
 * as launch, focus start and end, stage start, restart and end, ad views and currency spending.
 * Each event adds to or overwrites stored values through the add, setZero, get and setString
 * helpers at the end, so the counts persist across launches. A focus or stage record stays open
 * after its end call; the next startFocus or startStage sends it through AnalyticsManager when its
 * marker string is non-empty, then zeroes it. The start times used to measure durations live in
 * static fields, so they reset with the process while the stored counters do not.
 */
using System;

using UnityEngine;

using misc;
using Math = System.Math;

//----------------------------------------------------------
//
// AnalyticsManager Data
//
//----------------------------------------------------------
namespace logic {
public static class AnalyticsData {

    // A_aaaa_Version
    // A:旧バージョン,K:最新バージョン
    // aaaa:バージョンを示す文字列
    // Version:データの種類を示す文字列
    private static readonly string AKVERSION = "AK_1.0/";

    private static void resetForTheFirstLaunch(bool hard = false) {
    }

    public class AppItselfLogData {
        public int totalLaunchCount;
        public string launchDateTime;
        public int totalFocusTime;
        public int totalFocusCount;
        public int totalStageTime;
        public int totalStageCount;
        public string maxStageFullIndex;
    }

    /// <summary>
    /// Every key is built as prefix + section + name, e.g. AKVERSION + "AppItself/" +
    /// "TotalLaunchCount". Values are stored under these exact strings, so changing the prefix, a
    /// section name or any key text, including the MisstionType spelling, makes later reads miss
    /// the old entries and return 0 or an empty string.
    /// </summary>
    private static readonly string APPITSELF = AKVERSION + "AppItself/";
    private static readonly string AK_APPITSELF_TOTALLAUNCHCOUNT = APPITSELF + "TotalLaunchCount";
    private static readonly string AK_APPITSELF_LAUNCHDATETIME = APPITSELF + "LaunchDateTime";
    private static readonly string AK_APPITSELF_TOTALFOCUSTIME = APPITSELF + "TotalFocusTime";
    private static readonly string AK_APPITSELF_TOTALFOCUSCOUNT = APPITSELF + "TotalFocusCount";
    private static readonly string AK_APPITSELF_TOTALSTAGETIME = APPITSELF + "TotalStageTime";
    private static readonly string AK_APPITSELF_TOTALSTAGECOUNT = APPITSELF + "TotalStageCount";
    private static readonly string AK_APPITSELF_MAXSTAGEFULLINDEX = APPITSELF + "MaxStageFullIndex";
    /// <summary>
    /// Milliseconds of foreground focus time gathered by accumulateFocusTime. Unlike the other
    /// AppItself keys it is not copied into AppItselfLogData; only sendFocusTimeRemained reads it
    /// and only refreshFocusTime clears it.
    /// </summary>
    private static readonly string AK_APPITSELF_FOCUSTIMEREMAINED = APPITSELF + "FocusTimeRemained";
    /// <summary>
    /// Reads the current stored values into a new snapshot. Keys never written read as 0 or an
    /// empty string, so a fresh install yields all zeros and empty strings.
    /// </summary>
    public static AppItselfLogData getAppItselfLogData() {
        var l = new AppItselfLogData();
        l.totalLaunchCount = get(AK_APPITSELF_TOTALLAUNCHCOUNT);
        l.launchDateTime = getString(AK_APPITSELF_LAUNCHDATETIME);
        l.totalFocusTime = get(AK_APPITSELF_TOTALFOCUSTIME);
        l.totalFocusCount = get(AK_APPITSELF_TOTALFOCUSCOUNT);
        l.totalStageTime = get(AK_APPITSELF_TOTALSTAGETIME);
        l.totalStageCount = get(AK_APPITSELF_TOTALSTAGECOUNT);
        l.maxStageFullIndex = getString(AK_APPITSELF_MAXSTAGEFULLINDEX);
        return l;
    }

    /// <summary>
    /// Counts one more launch and overwrites the stored launch timestamp with the current UTC time,
    /// so only the latest launch time is kept.
    /// </summary>
    public static void launchApp() {
        add(AK_APPITSELF_TOTALLAUNCHCOUNT);
        setString(AK_APPITSELF_LAUNCHDATETIME, Helper.GetUtcDateTime());

        // 既存解析用プロジェクト互換
        int heroType = PlayerData.getHero();
        // A hero value of 0 is skipped; any other value is cast to BaseHero.HeroType and passed
        // on.
        if (heroType != 0){
            AnalyticsManager.setHeroType((BaseHero.HeroType)heroType);
        }
    }

    /// <summary>
    /// Keeps the highest stage index reached, stored as the string it was given. Both strings are
    /// parsed as integers, with null or empty treated as 0; a non-numeric string makes int.Parse
    /// throw.
    /// </summary>
    private static void updateMaxStage(string stageFullIndex) {
        string maxStageFullIndexStr = getString(AK_APPITSELF_MAXSTAGEFULLINDEX);
        int maxStageFullIndex = string.IsNullOrEmpty(maxStageFullIndexStr) ?
                                0 :
                                int.Parse(maxStageFullIndexStr);
        int currentStageFullIndex = string.IsNullOrEmpty(stageFullIndex) ?
                                    0 :
                                    int.Parse(stageFullIndex);
        // Example: stored "105" and current "112" gives 112 > 105, so "112" is stored, while
        // current "98" leaves "105". When the stored value is above 10000, any incoming index
        // replaces it, even a smaller one: stored "20000" and current "3" stores "3".
        if (currentStageFullIndex > maxStageFullIndex || maxStageFullIndex > 10000) {
            setString(AK_APPITSELF_MAXSTAGEFULLINDEX, stageFullIndex);
        }
    }

    /// <summary>
    /// In-memory focus state. The flag gates accumulateFocusTime and endFocus, startFocusSec is the
    /// UTC second the session began, and startRemainedFocusMSec is the millisecond mark from which
    /// the next accumulation is measured. None of these are stored, so after a process restart
    /// focusStarted is false until startFocus runs.
    /// </summary>
    private static bool focusStarted = false;
    private static long startFocusSec = 0;
    private static long startRemainedFocusMSec = 0;

    /// <summary>
    /// Snapshot of the open focus record as filled by getFocusLogData.
    /// </summary>
    public class FocusLogData {
        public int seq;
        public int sendFailCount;
        public string dateTime;
        public int time;
        public int totalStageStartCount;
        public int watchAdsCount;
        public int earnCoins;
        public int consumeCoins;
        public int consumeDias;
        public int heartsBoughtByDias;
        public int coinsBoughtByDias;
        public int diasBoughtByCoins;
        public int itemsBoughtByCoins;
        public int heartsBoughtByAd;
        public int diasBoughtByAd;
        public int diasBoughtByCash;
        public int earnDiasByReward;
    }

    private static readonly string FOCUS = AKVERSION + "Focus/";
    /// <summary>
    /// Seq and SendFailCount are not cleared by resetFocus, so the sequence number keeps rising
    /// across sessions and failures keep adding up until a send succeeds.
    /// </summary>
    private static readonly string AK_FOCUS_SEQ = FOCUS + "Seq";
    private static readonly string AK_FOCUS_SENDFAILCOUNT = FOCUS + "SendFailCount";
    private static readonly string AK_FOCUS_STARTDATETIME = FOCUS + "StartDateTime";
    private static readonly string AK_FOCUS_TIME = FOCUS + "Time";
    private static readonly string AK_FOCUS_TOTALSTAGESTARTCOUNT = FOCUS + "TotalStageStartCount";
    private static readonly string AK_FOCUS_WATCHADSCOUNT = FOCUS + "WatchAdsCount";
    private static readonly string AK_FOCUS_EARNCOINS = FOCUS + "EarnCoins";
    private static readonly string AK_FOCUS_CONSUMECOINS = FOCUS + "ConsumeCoins";
    private static readonly string AK_FOCUS_CONSUMEDIAS = FOCUS + "ConsumeDias";
    private static readonly string AK_FOCUS_HEARTSBOUGHTBYDIAS = FOCUS + "HeartsBoughtByDias";
    private static readonly string AK_FOCUS_COINSBOUGHTBYDIAS = FOCUS + "CoinsBoughtByDias";
    private static readonly string AK_FOCUS_DIASBOUGHTBYCOINS = FOCUS + "DiasBoughtByCoins";
    private static readonly string AK_FOCUS_ITEMSBOUGHTBYCOINS = FOCUS + "ItemsBoughtByCoins";
    private static readonly string AK_FOCUS_HEARTSBOUGHTBYAD = FOCUS + "HeartsBoughtByAd";
    private static readonly string AK_FOCUS_DIASBOUGHTBYAD = FOCUS + "DiasBoughtByAd";
    private static readonly string AK_FOCUS_DIASBOUGHTBYCASH = FOCUS + "DiasBoughtByCash";
    private static readonly string AK_FOCUS_EARNDIASBYREWARD = FOCUS + "EarnDiasByReward";
    public static FocusLogData getFocusLogData() {
        var l = new FocusLogData();
        l.seq = get(AK_FOCUS_SEQ);
        l.sendFailCount = get(AK_FOCUS_SENDFAILCOUNT);
        l.dateTime = getString(AK_FOCUS_STARTDATETIME);
        l.time = get(AK_FOCUS_TIME);
        l.totalStageStartCount = get(AK_FOCUS_TOTALSTAGESTARTCOUNT);
        l.watchAdsCount = get(AK_FOCUS_WATCHADSCOUNT);
        l.earnCoins = get(AK_FOCUS_EARNCOINS);
        l.consumeCoins = get(AK_FOCUS_CONSUMECOINS);
        l.consumeDias = get(AK_FOCUS_CONSUMEDIAS);
        l.heartsBoughtByDias = get(AK_FOCUS_HEARTSBOUGHTBYDIAS);
        l.coinsBoughtByDias = get(AK_FOCUS_COINSBOUGHTBYDIAS);
        l.diasBoughtByCoins = get(AK_FOCUS_DIASBOUGHTBYCOINS);
        l.itemsBoughtByCoins = get(AK_FOCUS_ITEMSBOUGHTBYCOINS);
        l.heartsBoughtByAd = get(AK_FOCUS_HEARTSBOUGHTBYAD);
        l.diasBoughtByAd = get(AK_FOCUS_DIASBOUGHTBYAD);
        l.diasBoughtByCash = get(AK_FOCUS_DIASBOUGHTBYCASH);
        l.earnDiasByReward = get(AK_FOCUS_EARNDIASBYREWARD);
        return l;
    }

    /// <summary>
    /// Closes any pending record before opening a new one. A non-empty start timestamp means the
    /// previous session was never sent, so it is sent and reset; otherwise only a reset runs, so
    /// stale counters start from zero.
    /// </summary>
    public static void startFocus() {
        if (getString(AK_FOCUS_STARTDATETIME) != string.Empty) {
            sendAndResetFocus();
        } else {
            resetFocus();
        }

        // After the reset the sequence number and the lifetime focus count each go up by one and
        // both timers restart, so focus time measured later counts from here.
        add(AK_FOCUS_SEQ);
        add(AK_APPITSELF_TOTALFOCUSCOUNT);
        setString(AK_FOCUS_STARTDATETIME, Helper.GetUtcDateTime());
        startFocusSec = Helper.GetUtcSec();
        startRemainedFocusMSec = Helper.GetUtcMSec();
        focusStarted = true;
    }

    /// <summary>
    /// Adds the foreground milliseconds since the last mark, then passes the running
    /// FocusTimeRemained total to AnalyticsManager. The total is not cleared here; refreshFocusTime
    /// does that.
    /// </summary>
    public static void sendFocusTimeRemained() // 集中時間の積算をこのタイミングで行うとバックグラウンドの時間を差し引いて積算される
    {
        accumulateFocusTime();

        AnalyticsManager.SendFocusDataRemained(AnalyticsData.get(AK_APPITSELF_FOCUSTIMEREMAINED));
    }

    public static void refreshFocusTime() {
        // Zeroes the millisecond total that sendFocusTimeRemained reports, so the next report
        // counts only time gathered after this call.
        setZero(AK_APPITSELF_FOCUSTIMEREMAINED); // 大雑把な修正かも
    }

    public static void endFocus() {
        // このタイミングで集中時間の積算を行うとバックグラウンドの時間を差し引いて積算される
        accumulateFocusTime();

        // Calling endFocus twice, or without startFocus, stops here and adds no time. The first
        // call clears the flag, so a second call does nothing.
        if (!focusStarted) {
            return;
        }

        focusStarted = false;

        // Whole seconds from startFocus to now: a session started at 1000 and ending at 1090 adds
        // 90 to both the session time and the lifetime total. The start timestamp is left as is,
        // so the record stays pending until the next startFocus or sendAndResetFocus.
        int focusTimeSec = (int)(Helper.GetUtcSec() - startFocusSec);

        add(AK_FOCUS_TIME, focusTimeSec);
        add(AK_APPITSELF_TOTALFOCUSTIME, focusTimeSec);
    }

    /// <summary>
    /// Sends only when a start timestamp is stored. A false result from
    /// AnalyticsManager.SendFocusData counts one more send failure, and true zeroes the failure
    /// count. The record is reset either way, so the counters from a failed send are not resent;
    /// only the failure is counted.
    /// </summary>
    public static void sendAndResetFocus() {
        if (getString(AK_FOCUS_STARTDATETIME) != string.Empty) {
            if (!AnalyticsManager.SendFocusData()) {
                add(AK_FOCUS_SENDFAILCOUNT);
            } else {
                setZero(AK_FOCUS_SENDFAILCOUNT);
            }
        }

        resetFocus();
    }

    /// <summary>
    /// Each call counts only the span since the previous call or since startFocus, because the mark
    /// is moved to now afterwards.
    /// </summary>
    private static void accumulateFocusTime() {
        if (!focusStarted) {
            return; //ここに来たら問題
        }

        long diffRemainedFocusMSec = Helper.GetUtcMSec() - startRemainedFocusMSec;
        // The span is clamped to 0..1,200,000 ms. A clock that went backwards adds 0, a 30-minute
        // span adds only 20 minutes, and the clamp keeps the int cast in range.
        diffRemainedFocusMSec = Math.Max(diffRemainedFocusMSec, 0);
        diffRemainedFocusMSec = Math.Min(diffRemainedFocusMSec, 1200000L); //バグなどでおかしな値になったとき対策

        add(AK_APPITSELF_FOCUSTIMEREMAINED, (int)diffRemainedFocusMSec);

        startRemainedFocusMSec = Helper.GetUtcMSec(); // バックグラウンド時の時間を積算しないように
    }

    /// <summary>
    /// Clearing the start timestamp is what tells startFocus and sendAndResetFocus that no session
    /// is pending.
    /// </summary>
    private static void resetFocus() {
        setString(AK_FOCUS_STARTDATETIME, string.Empty);
        setZero(AK_FOCUS_TIME);
        setZero(AK_FOCUS_TOTALSTAGESTARTCOUNT);
        resetEconomyForFocus();
    }

    /// <summary>
    /// Snapshot of the open stage record. dateTime comes from the first-start key, which startStage
    /// sets once per record, while time, startCount and the outcome counts add up across every
    /// restartStage attempt in the same record.
    /// </summary>
    public class StageLogData {
        public int seq;
        public int sendFailCount;
        public string fullIndex;
        public string chapterID;
        public string stageID;
        public string missionType;
        public string dateTime;
        public int refocusCount;
        public int time;
        public int startCount;
        public int usedHeartCount;
        public int retryCount;
        public int dieCount;
        public int successCount;
        public int failCount;
        public int success0Count;
        public int success1Count;
        public int success2Count;
        public int success3Count;
        public int sumDist;
        public int sumSuccessScore;
        public int sumFailScore;
        public int watchAdsCount;
        public int earnCoins;
        public int consumeCoins;
        public int consumeDias;
        public int heartsBoughtByDias;
        public int coinsBoughtByDias;
        public int diasBoughtByCoins;
        public int itemsBoughtByCoins;
        public int heartsBoughtByAd;
        public int diasBoughtByAd;
        public int diasBoughtByCash;
    }

    private static readonly string STAGE = AKVERSION + "Stage/";
    private static readonly string AK_STAGE_SEQ = STAGE + "Seq";
    private static readonly string AK_STAGE_SENDFAILCOUNT = STAGE + "SendFailCount";
    /// <summary>
    /// A non-empty full index marks a stage record as open; startStage, restartStage and
    /// sendAndResetStage all test it.
    /// </summary>
    private static readonly string AK_STAGE_FULLINDEX = STAGE + "FullIndex";
    private static readonly string AK_STAGE_CHAPTERID = STAGE + "ChapterID";
    private static readonly string AK_STAGE_STAGEID = STAGE + "StageID";
    private static readonly string AK_STAGE_MISSTIONTYPE = STAGE + "MisstionType";
    private static readonly string AK_STAGE_FIRSTSTARTDATETIME = STAGE + "FirstStartDateTime";
    private static readonly string AK_STAGE_REFOCUSCOUNT = STAGE + "RefocusCount";
    private static readonly string AK_STAGE_TIME = STAGE + "Time";
    private static readonly string AK_STAGE_STARTCOUNT = STAGE + "StartCount";
    private static readonly string AK_STAGE_USEDHEARTCOUNT = STAGE + "UsedHeartCount";
    private static readonly string AK_STAGE_RETRYCOUNT = STAGE + "RetryCount";
    private static readonly string AK_STAGE_DIECOUNT = STAGE + "DieCount";
    private static readonly string AK_STAGE_SUCCESSCOUNT = STAGE + "SuccessCount";
    private static readonly string AK_STAGE_FAILCOUNT = STAGE + "FailCount";
    private static readonly string AK_STAGE_SUCCESS0COUNT = STAGE + "Success0Count";
    private static readonly string AK_STAGE_SUCCESS1COUNT = STAGE + "Success1Count";
    private static readonly string AK_STAGE_SUCCESS2COUNT = STAGE + "Success2Count";
    private static readonly string AK_STAGE_SUCCESS3COUNT = STAGE + "Success3Count";
    private static readonly string AK_STAGE_SUMDIST = STAGE + "SumDist";
    private static readonly string AK_STAGE_SUMSUCCESSSCORE = STAGE + "SumSuccessScore";
    private static readonly string AK_STAGE_SUMFAILSCORE = STAGE + "SumFailScore";
    private static readonly string AK_STAGE_WATCHADSCOUNT = STAGE + "WatchAdsCount";
    private static readonly string AK_STAGE_EARNCOINS = STAGE + "EarnCoins";
    private static readonly string AK_STAGE_CONSUMECOINS = STAGE + "ConsumeCoins";
    private static readonly string AK_STAGE_CONSUMEDIAS = STAGE + "ConsumeDias";
    private static readonly string AK_STAGE_HEARTSBOUGHTBYDIAS = STAGE + "HeartsBoughtByDias";
    private static readonly string AK_STAGE_COINSBOUGHTBYDIAS = STAGE + "CoinsBoughtByDias";
    private static readonly string AK_STAGE_DIASBOUGHTBYCOINS = STAGE + "DiasBoughtByCoins";
    private static readonly string AK_STAGE_ITEMSBOUGHTBYCOINS = STAGE + "ItemsBoughtByCoins";
    private static readonly string AK_STAGE_HEARTSBOUGHTBYAD = STAGE + "HeartsBoughtByAd";
    private static readonly string AK_STAGE_DIASBOUGHTBYAD = STAGE + "DiasBoughtByAd";
    private static readonly string AK_STAGE_DIASBOUGHTBYCASH = STAGE + "DiasBoughtByCash";
    public static StageLogData getStageLogData() {
        var l = new StageLogData();
        l.seq = get(AK_STAGE_SEQ);
        l.sendFailCount = get(AK_STAGE_SENDFAILCOUNT);
        l.fullIndex = getString(AK_STAGE_FULLINDEX);
        l.chapterID = getString(AK_STAGE_CHAPTERID);
        l.stageID = getString(AK_STAGE_STAGEID);
        l.missionType = getString(AK_STAGE_MISSTIONTYPE);
        l.dateTime = getString(AK_STAGE_FIRSTSTARTDATETIME);
        l.refocusCount = get(AK_STAGE_REFOCUSCOUNT);
        l.time = get(AK_STAGE_TIME);
        l.startCount = get(AK_STAGE_STARTCOUNT);
        l.usedHeartCount = get(AK_STAGE_USEDHEARTCOUNT);
        l.retryCount = get(AK_STAGE_RETRYCOUNT);
        l.dieCount = get(AK_STAGE_DIECOUNT);
        l.successCount = get(AK_STAGE_SUCCESSCOUNT);
        l.failCount = get(AK_STAGE_FAILCOUNT);
        l.success0Count = get(AK_STAGE_SUCCESS0COUNT);
        l.success1Count = get(AK_STAGE_SUCCESS1COUNT);
        l.success2Count = get(AK_STAGE_SUCCESS2COUNT);
        l.success3Count = get(AK_STAGE_SUCCESS3COUNT);
        l.sumDist = get(AK_STAGE_SUMDIST);
        l.sumSuccessScore = get(AK_STAGE_SUMSUCCESSSCORE);
        l.sumFailScore = get(AK_STAGE_SUMFAILSCORE);
        l.watchAdsCount = get(AK_STAGE_WATCHADSCOUNT);
        l.earnCoins = get(AK_STAGE_EARNCOINS);
        l.consumeCoins = get(AK_STAGE_CONSUMECOINS);
        l.consumeDias = get(AK_STAGE_CONSUMEDIAS);
        l.heartsBoughtByDias = get(AK_STAGE_HEARTSBOUGHTBYDIAS);
        l.coinsBoughtByDias = get(AK_STAGE_COINSBOUGHTBYDIAS);
        l.diasBoughtByCoins = get(AK_STAGE_DIASBOUGHTBYCOINS);
        l.itemsBoughtByCoins = get(AK_STAGE_ITEMSBOUGHTBYCOINS);
        l.heartsBoughtByAd = get(AK_STAGE_HEARTSBOUGHTBYAD);
        l.diasBoughtByAd = get(AK_STAGE_DIASBOUGHTBYAD);
        l.diasBoughtByCash = get(AK_STAGE_DIASBOUGHTBYCASH);
        return l;
    }

    /// <summary>
    /// Like startFocus, this sends and resets a pending record, or only resets when none is open.
    /// It then stores the stage identity and first-start time and calls restartStage, which finds
    /// the full index already set and so does the per-attempt counting instead of calling back
    /// here.
    /// </summary>
    public static void startStage(PortalToGame.Stage stage) {
        if (getString(AK_STAGE_FULLINDEX) != string.Empty) {
            sendAndResetStage();
        } else {
            resetStage();
        }

        add(AK_STAGE_SEQ);
        setString(AK_STAGE_FULLINDEX, stage.fullIndex);
        setString(AK_STAGE_CHAPTERID, stage.chapter.id);
        setString(AK_STAGE_STAGEID, stage.id);

        // The max stage is taken from stage.normalFullIndex, while the record holds
        // stage.fullIndex.
        updateMaxStage(stage.normalFullIndex);
        setString(AK_STAGE_MISSTIONTYPE, stage.type);
        setString(AK_STAGE_FIRSTSTARTDATETIME, Helper.GetUtcDateTime());
        restartStage(stage);
    }

    /// <summary>
    /// Counts one attempt within the open record. The record, focus and lifetime stage counters go
    /// up, the stage timer restarts for endStage, and a start event is sent. With no open record it
    /// hands off to startStage, which opens one and calls back.
    /// </summary>
    public static void restartStage(PortalToGame.Stage stage) {
        if(getString(AK_STAGE_FULLINDEX) == string.Empty) {
            startStage(stage);
            return;
        }

        add(AK_STAGE_STARTCOUNT);
        add(AK_FOCUS_TOTALSTAGESTARTCOUNT);
        add(AK_APPITSELF_TOTALSTAGECOUNT);
        startStageSec = Helper.GetUtcSec();
        AnalyticsManager.newProgressionEventStageStart(stage.chapter.id, stage.id);

        // Also moves the focus millisecond mark, so focus time up to this stage start is added to
        // FocusTimeRemained now.
        accumulateFocusTime();
    }

    /// <summary>
    /// The heart is always counted in the stored record, but the event is only sent when
    /// PortalToGame.CurrentStage is not null.
    /// </summary>
    public static void useHeartInStage() {
        add(AK_STAGE_USEDHEARTCOUNT);
        PortalToGame.Stage stage = PortalToGame.CurrentStage;
        if(stage != null) {
            AnalyticsManager.newResourceEventUseHeart(stage.chapter.id, stage.id);
        }
    }

    /// <summary>
    /// retry, exit and die are counted as failures; success0 to success3 are successes whose digit
    /// is the grade passed to the first-grade event.
    /// </summary>
    public enum EndStageType {
        retry,
        exit,
        die,
        success0,
        success1,
        success2,
        success3,
    }

    /// <summary>
    /// Adds the time since the last restartStage to the stage and lifetime totals and adds
    /// normalizedDist to the distance sum, then counts the outcome; distance is used only for the
    /// die event. A null stage still updates the stored counters but sends no events. The record
    /// stays open, so later restarts keep adding to it until the next startStage sends it.
    /// </summary>
    public static void endStage(PortalToGame.Stage stage, EndStageType t, int normalizedDist, int distance, int missionScore) {
        // Example: restartStage at second 500 and endStage at second 545 adds 45 seconds.
        int stageTimeSec = (int)(Helper.GetUtcSec() - startStageSec);
        add(AK_STAGE_TIME, stageTimeSec);
        add(AK_APPITSELF_TOTALSTAGETIME, stageTimeSec);
        add(AK_STAGE_SUMDIST, normalizedDist);
        switch(t) {
        // A retry counts both as a retry and as a failure, so failCount equals retries plus exits
        // plus deaths within one record.
        case EndStageType.retry:
            add(AK_STAGE_RETRYCOUNT);
            add(AK_STAGE_FAILCOUNT);
            add(AK_STAGE_SUMFAILSCORE, missionScore);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageFail(stage.chapter.id, stage.id, missionScore);
            }
            break;
        case EndStageType.exit:
            add(AK_STAGE_FAILCOUNT);
            add(AK_STAGE_SUMFAILSCORE, missionScore);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageFail(stage.chapter.id, stage.id, missionScore);
            }
            break;
        case EndStageType.die:
            add(AK_STAGE_DIECOUNT);
            add(AK_STAGE_FAILCOUNT);
            add(AK_STAGE_SUMFAILSCORE, missionScore);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageFail(stage.chapter.id, stage.id, missionScore);
            }
            if (stage != null) {
                AnalyticsManager.newDesignEventStageDieDist(stage.chapter.id, stage.id, distance);
            }
            break;
        // Each success adds to successCount, the score sum and its grade counter. The first-grade
        // event is skipped when stage.dist equals Game.maxDistValue.
        case EndStageType.success0:
            add(AK_STAGE_SUCCESSCOUNT);
            add(AK_STAGE_SUMSUCCESSSCORE, missionScore);
            add(AK_STAGE_SUCCESS0COUNT);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageComplete(stage.chapter.id, stage.id, missionScore);
            }
            if (stage != null && stage.dist != Game.maxDistValue) {
                AnalyticsManager.newDesignEventStageFirstGrade(stage.chapter.id, stage.id, 0);
            }
            break;
        case EndStageType.success1:
            add(AK_STAGE_SUCCESSCOUNT);
            add(AK_STAGE_SUMSUCCESSSCORE, missionScore);
            add(AK_STAGE_SUCCESS1COUNT);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageComplete(stage.chapter.id, stage.id, missionScore);
            }
            if (stage != null && stage.dist != Game.maxDistValue) {
                AnalyticsManager.newDesignEventStageFirstGrade(stage.chapter.id, stage.id, 1);
            }
            break;
        case EndStageType.success2:
            add(AK_STAGE_SUCCESSCOUNT);
            add(AK_STAGE_SUMSUCCESSSCORE, missionScore);
            add(AK_STAGE_SUCCESS2COUNT);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageComplete(stage.chapter.id, stage.id, missionScore);
            }
            if (stage != null && stage.dist != Game.maxDistValue) {
                AnalyticsManager.newDesignEventStageFirstGrade(stage.chapter.id, stage.id, 2);
            }
            break;
        case EndStageType.success3:
            add(AK_STAGE_SUCCESSCOUNT);
            add(AK_STAGE_SUMSUCCESSSCORE, missionScore);
            add(AK_STAGE_SUCCESS3COUNT);
            if (stage != null) {
                AnalyticsManager.newProgressionEventStageComplete(stage.chapter.id, stage.id, missionScore);
            }
            if (stage != null && stage.dist != Game.maxDistValue) {
                AnalyticsManager.newDesignEventStageFirstGrade(stage.chapter.id, stage.id, 3);
            }
            break;
        }
    }

    /// <summary>
    /// Counts refocus events in the open stage record.
    /// </summary>
    public static void refocusStage() {
        add(AK_STAGE_REFOCUSCOUNT);
    }

    /// <summary>
    /// Uses the same send, failure-count and reset steps as sendAndResetFocus, with the stage full
    /// index as the pending marker; the stage Seq and SendFailCount also survive resetStage.
    /// </summary>
    public static void sendAndResetStage() {
        if (getString(AK_STAGE_FULLINDEX) != string.Empty) {
            if (!AnalyticsManager.SendStageData()) {
                add(AK_STAGE_SENDFAILCOUNT);
            } else {
                setZero(AK_STAGE_SENDFAILCOUNT);
            }
        }

        resetStage();
    }

    /// <summary>
    /// Clears the identity strings, counts, sums and stage economy counters; emptying the full
    /// index is what closes the record.
    /// </summary>
    private static void resetStage() {
        setString(AK_STAGE_FULLINDEX, string.Empty);
        setString(AK_STAGE_CHAPTERID, string.Empty);
        setString(AK_STAGE_STAGEID, string.Empty);
        setString(AK_STAGE_MISSTIONTYPE, string.Empty);
        setString(AK_STAGE_FIRSTSTARTDATETIME, string.Empty);
        setZero(AK_STAGE_REFOCUSCOUNT);
        setZero(AK_STAGE_TIME);
        setZero(AK_STAGE_STARTCOUNT);
        setZero(AK_STAGE_USEDHEARTCOUNT);
        setZero(AK_STAGE_RETRYCOUNT);
        setZero(AK_STAGE_DIECOUNT);
        setZero(AK_STAGE_SUCCESSCOUNT);
        setZero(AK_STAGE_FAILCOUNT);
        setZero(AK_STAGE_SUCCESS0COUNT);
        setZero(AK_STAGE_SUCCESS1COUNT);
        setZero(AK_STAGE_SUCCESS2COUNT);
        setZero(AK_STAGE_SUCCESS3COUNT);
        setZero(AK_STAGE_SUMDIST);
        setZero(AK_STAGE_SUMSUCCESSSCORE);
        setZero(AK_STAGE_SUMFAILSCORE);
        resetEconomyForStage();
    }

    private static long startStageSec = 0;

    /// <summary>
    /// Zeroes the twelve focus economy counters, including EarnDiasByReward, which has no stage
    /// counterpart. resetEconomyForStage below zeroes the matching eleven stage counters.
    /// </summary>
    public static void resetEconomyForFocus() {
        setZero(AK_FOCUS_WATCHADSCOUNT);
        setZero(AK_FOCUS_HEARTSBOUGHTBYAD);
        setZero(AK_FOCUS_DIASBOUGHTBYAD);
        setZero(AK_FOCUS_EARNCOINS);
        setZero(AK_FOCUS_CONSUMECOINS);
        setZero(AK_FOCUS_DIASBOUGHTBYCOINS);
        setZero(AK_FOCUS_ITEMSBOUGHTBYCOINS);
        setZero(AK_FOCUS_CONSUMEDIAS);
        setZero(AK_FOCUS_HEARTSBOUGHTBYDIAS);
        setZero(AK_FOCUS_COINSBOUGHTBYDIAS);
        setZero(AK_FOCUS_DIASBOUGHTBYCASH);
        setZero(AK_FOCUS_EARNDIASBYREWARD);
    }

    public static void resetEconomyForStage() {
        setZero(AK_STAGE_WATCHADSCOUNT);
        setZero(AK_STAGE_HEARTSBOUGHTBYAD);
        setZero(AK_STAGE_DIASBOUGHTBYAD);
        setZero(AK_STAGE_EARNCOINS);
        setZero(AK_STAGE_CONSUMECOINS);
        setZero(AK_STAGE_DIASBOUGHTBYCOINS);
        setZero(AK_STAGE_ITEMSBOUGHTBYCOINS);
        setZero(AK_STAGE_CONSUMEDIAS);
        setZero(AK_STAGE_HEARTSBOUGHTBYDIAS);
        setZero(AK_STAGE_COINSBOUGHTBYDIAS);
        setZero(AK_STAGE_DIASBOUGHTBYCASH);
    }

    /// <summary>
    /// Economy events write the same amount to both the focus and the stage record. These keys are
    /// written even when no record is open; the next startFocus or startStage then resets them, so
    /// those amounts are dropped. Every call counts one ad, and hearts and dias are added only when
    /// positive.
    /// </summary>
    public static void watchAd(int heartsEarned, int diasEarned) {
        add(AK_FOCUS_WATCHADSCOUNT);
        add(AK_STAGE_WATCHADSCOUNT);
        if (heartsEarned > 0) {
            add(AK_FOCUS_HEARTSBOUGHTBYAD, heartsEarned);
            add(AK_STAGE_HEARTSBOUGHTBYAD, heartsEarned);
        }
        if (diasEarned > 0) {
            add(AK_FOCUS_DIASBOUGHTBYAD, diasEarned);
            add(AK_STAGE_DIASBOUGHTBYAD, diasEarned);
        }
    }

    /// <summary>
    /// Goes to the focus record only, since no stage key exists for it. Unlike earnCoins, it does
    /// not skip zero or negative values.
    /// </summary>
    public static void earnDiasByReward(int diasEarned) {
        add(AK_FOCUS_EARNDIASBYREWARD, diasEarned);
    }

    /// <summary>
    /// Zero or negative amounts are ignored.
    /// </summary>
    public static void earnCoins(int value) {
        if (value <= 0) {
            return;
        }
        add(AK_FOCUS_EARNCOINS, value);
        add(AK_STAGE_EARNCOINS, value);
    }

    /// <summary>
    /// The spent coins are added as given, even when zero or negative, while the dias and items
    /// received are added only when positive. consumeDias follows the same pattern for dias spent
    /// and hearts or coins received.
    /// </summary>
    public static void consumeCoins(int coins, int diasEarned, int itemsEarned) {
        add(AK_FOCUS_CONSUMECOINS, coins);
        add(AK_STAGE_CONSUMECOINS, coins);
        if (diasEarned > 0) {
            add(AK_FOCUS_DIASBOUGHTBYCOINS, diasEarned);
            add(AK_STAGE_DIASBOUGHTBYCOINS, diasEarned);
        }
        if (itemsEarned > 0) {
            add(AK_FOCUS_ITEMSBOUGHTBYCOINS, itemsEarned);
            add(AK_STAGE_ITEMSBOUGHTBYCOINS, itemsEarned);
        }
    }

    public static void consumeDias(int dias, int heartsEarned, int coinsEarned) {
        add(AK_FOCUS_CONSUMEDIAS, dias);
        add(AK_STAGE_CONSUMEDIAS, dias);
        if (heartsEarned > 0) {
            add(AK_FOCUS_HEARTSBOUGHTBYDIAS, heartsEarned);
            add(AK_STAGE_HEARTSBOUGHTBYDIAS, heartsEarned);
        }
        if (coinsEarned > 0) {
            add(AK_FOCUS_COINSBOUGHTBYDIAS, coinsEarned);
            add(AK_STAGE_COINSBOUGHTBYDIAS, coinsEarned);
        }
    }

    /// <summary>
    /// Zero or negative amounts are ignored, so only a positive number of dias bought is counted.
    /// </summary>
    public static void payCash(int diasEarned) {
        if(diasEarned <= 0) {
            return;
        }
        add(AK_FOCUS_DIASBOUGHTBYCASH, diasEarned);
        add(AK_STAGE_DIASBOUGHTBYCASH, diasEarned);
    }

    /// <summary>
    /// Storage helpers shared by every method above; each one reads or writes PlayerPrefs directly.
    /// </summary>
    public static void setZero(string path) {
        PlayerPrefs.SetInt(path, 0);
    }

    /// <summary>
    /// Read-modify-write on the stored int. With value defaulting to 1 it is a counter increment,
    /// and a missing key starts from 0, so an absent key given value 45 becomes 45.
    /// </summary>
    public static void add(string path, int value = 1) {
        int v = get(path);
        v += value;
        PlayerPrefs.SetInt(path, v);
    }

    /// <summary>
    /// Missing keys read as 0, so a counter needs no setup before its first add.
    /// </summary>
    public static int get(string path) {
        return PlayerPrefs.GetInt(path, 0);
    }

    public static void setString(string path, string str) {
        PlayerPrefs.SetString(path, str);
    }

    /// <summary>
    /// Missing keys read as an empty string, the value the open-record checks compare against.
    /// </summary>
    public static string getString(string path) {
        return PlayerPrefs.GetString(path, string.Empty);
    }
}
}
