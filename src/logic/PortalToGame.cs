using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace logic
{
/// <summary>
/// The way from the stage select screen into a stage. It reads the chapters and their stages from
/// Resources "chapters.json" and the player's progress on them from PlayerData, keeps the chapter
/// selected on the screen, and starts a stage: goToStage, goToEventStage and goToContestStage set
/// CurrentStage, which the game scene loads, and transit SelectStage STARTGAME.
///
/// Normal chapters are the stage list, in file order. Chapter 0 is open; a later chapter opens
/// when the one before it is cleared (every stage run to the end) with starCountForClear stars,
/// or when it was bought (Shop.buyUnlockChapter). A stage opens when the one before it in its
/// chapter was run to the end. Contest chapters are not listed; their stages are what the daily
/// contest plays. Event stages come from an asset bundle named by a notice.
///
/// chapters.json: {"chapters":[{"id":"W1", "title":"World 1", "desc":"...",
///   "gameType":"Normal|Contest", "BGs":["backgrounddata sprite",...] (back to front),
///   "starCountForClear":8, "costForUnlockNextChapter":30 (diamonds), "reward":10 (diamonds
///   given once when the chapter is cleared with its stars), "hided":false (optional; a greyed
///   chapter that cannot be picked),
///   "stages":[{"id":"S1", "title":"Stage 1", "stageFile":"level/W1S1/stage",
///              "type":"coin|time|item|monster", "targetName":"coin"}, ...]}, ...]}
/// Progress in PlayerData: stage values Dist and BestGrade (written by Game), chapter values
/// "unlocked" (bought), "lastPlayedStage" and "clearRewarded" (the clear was acted on), the
/// last played chapter index, and the hard stages of the settings (a JSON array of
/// chapter id + stage id, e.g. ["W2S4"]).
/// </summary>
public class PortalToGame
{
    public class Stage
    {
        public Chapter chapter;
        public string id;
        public string title;
        public string stageFile;
        public AssetBundle assetBundle;
        /// <summary>
        /// The goal type: "time", "coin", "item" or "monster".
        /// </summary>
        public string type;
        public string targetName;
        /// <summary>
        /// The index in its chapter.
        /// </summary>
        public int index;
        /// <summary>
        /// (chapter index + 1) * 100 + stage index + 1 for a Normal stage ("101" for the first);
        /// chapter id + stage id for the others.
        /// </summary>
        public string fullIndex;
        /// <summary>
        /// fullIndex for a Normal stage, "0" for the others, so that only Normal stages count as
        /// progress.
        /// </summary>
        public string normalFullIndex;
        /// <summary>
        /// The best distance run, 0..Game.maxDistValue; the maximum means run to the end.
        /// </summary>
        public int dist;
        public int bestGrade;
        public bool isUnlocked;
        public bool isHard;
    }

    public class Chapter
    {
        public enum GameType
        {
            Normal,
            Event,
            Contest
        }

        public string id;
        public string title;
        public string desc;
        public GameType gameType;
        public List<string> BGs = new List<string>();
        public int starCountForClear;
        public int costForUnlockNextChapter;
        public int reward;
        public bool hided;
        /// <summary>
        /// The index among the chapters of its game type.
        /// </summary>
        public int index;
        public bool isUnlocked;
        /// <summary>
        /// Every stage was run to the end.
        /// </summary>
        public bool isCleared;
        public int currentStarCount;
        public List<Stage> stages = new List<Stage>();
    }

    /// <summary>
    /// The stage being played or last played; null before the first.
    /// </summary>
    static public Stage CurrentStage = null;
    /// <summary>
    /// The chapter id under which event stages keep their progress.
    /// </summary>
    static public string EventChapterID = "EV";

    // What the stage select screen has to show once for the chapter just cleared.
    static public bool NeedToShowChapterUnlock = false;
    static public int NeedToGiveReward = 0;
    static public bool NeedToShowLastChapterClear = false;

    static public void resetNeededActs()
    {
        NeedToShowChapterUnlock = false;
        NeedToGiveReward = 0;
        NeedToShowLastChapterClear = false;
    }

    /// <summary>
    /// The stage after the current one in its Normal chapter, once the current one is cleared;
    /// null otherwise.
    /// </summary>
    static public Stage getNextStage()
    {
        Stage stage = CurrentStage;
        if (stage == null || stage.chapter.gameType != Chapter.GameType.Normal || stage.index + 1 >= stage.chapter.stages.Count)
        {
            return null;
        }
        if (PlayerData.getStageValue(stage.chapter.id, stage.id, "Dist") != Game.maxDistValue)
        {
            return null;
        }
        return stage.chapter.stages[stage.index + 1];
    }

    private SelectStage _selectStage;
    private List<Chapter> _chapters = new List<Chapter>();
    private List<Chapter> _contestChapters = new List<Chapter>();
    private int _selectedChapterIndex;

    public PortalToGame(SelectStage selectStage)
    {
        _selectStage = selectStage;

        readChapters();
        readProgress();

        _selectedChapterIndex = Mathf.Clamp(PlayerData.getLastPlayedChapterIndex(), 0, _chapters.Count - 1);
        checkChapterClear(getSelectedChapter());
    }

    public int getCurrentChapterIndex()
    {
        return _selectedChapterIndex;
    }

    /// <summary>
    /// The Normal chapter at this index, or null past the end.
    /// </summary>
    public Chapter getChapter(int index)
    {
        if (index < 0 || index >= _chapters.Count)
        {
            return null;
        }
        return _chapters[index];
    }

    /// <summary>
    /// The stage at this index of the selected chapter, or null past the end.
    /// </summary>
    public Stage getStage(int index)
    {
        Chapter chapter = getSelectedChapter();
        if (index < 0 || index >= chapter.stages.Count)
        {
            return null;
        }
        return chapter.stages[index];
    }

    public Chapter getSelectedChapter()
    {
        return _chapters[_selectedChapterIndex];
    }

    public int getLastPlayedStageIndex()
    {
        return PlayerData.getChapterValue(getSelectedChapter().id, "lastPlayedStage");
    }

    public int getTotalChaptersCount()
    {
        return _chapters.Count;
    }

    public void selectChapter(int index)
    {
        if (getChapter(index) == null)
        {
            return;
        }
        _selectedChapterIndex = index;
    }

    /// <summary>
    /// Starts the stage at this index of the selected chapter; a locked stage does not start.
    /// </summary>
    public void goToStage(int index)
    {
        Stage stage = getStage(index);
        if (stage == null || !stage.isUnlocked)
        {
            return;
        }
        PlayerData.setLastPlayedChapterIndex(_selectedChapterIndex);
        PlayerData.setChapterValue(stage.chapter.id, "lastPlayedStage", index);

        start(stage);
    }

    /// <summary>
    /// Starts the event stage "fileName" from its asset bundle, or from Resources
    /// fileName + "/stage" when bundle is null. False when its stage.json is missing or of another
    /// level version; the bundle then stays the caller's. On success this keeps the bundle until
    /// unloadEventStage.
    /// </summary>
    public bool goToEventStage(string fileName, AssetBundle bundle)
    {
        string stageFile = fileName;
        TextAsset asset;
        if (bundle != null)
        {
            asset = bundle.LoadAsset<TextAsset>("Assets/Resources/" + fileName + "/stage.json");
        }
        else
        {
            stageFile = fileName + "/stage";
            asset = Resources.Load(stageFile) as TextAsset;
        }

        JsonData root = level.LevelSerializer.loadJsonFile(asset);
        if (root == null)
        {
            return false;
        }
        JsonData config = root["config"];
        if ((string)config["version"] != Common.levelVersion)
        {
            return false;
        }

        Chapter chapter = new Chapter();
        chapter.id = EventChapterID;
        chapter.title = "EVENT";
        chapter.gameType = Chapter.GameType.Event;

        JsonData goal = config["goal"];
        Stage stage = new Stage();
        stage.chapter = chapter;
        stage.id = (string)config["name"];
        stage.title = (string)config["title"];
        stage.stageFile = stageFile;
        stage.type = (string)goal["type"];
        stage.targetName = goal.Keys.Contains("targetName") ? (string)goal["targetName"] : string.Empty;
        stage.index = 0;
        chapter.stages.Add(stage);
        setIndices(stage);
        readStageProgress(stage);

        unloadEventStage();
        stage.assetBundle = bundle;
        start(stage);
        return true;
    }

    /// <summary>
    /// Starts the contest stage named by chapter id + stage id; false when no Contest chapter has
    /// it.
    /// </summary>
    public bool goToContestStage(string stageKey)
    {
        foreach (Chapter chapter in _contestChapters)
        {
            foreach (Stage stage in chapter.stages)
            {
                if (chapter.id + stage.id == stageKey)
                {
                    start(stage);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Releases the asset bundle of the last event stage, if one is still loaded.
    /// </summary>
    public void unloadEventStage()
    {
        if (CurrentStage != null && CurrentStage.assetBundle != null)
        {
            CurrentStage.assetBundle.Unload(false);
            CurrentStage.assetBundle = null;
        }
    }

    void start(Stage stage)
    {
        if (stage.assetBundle == null)
        {
            unloadEventStage();
        }
        CurrentStage = stage;
        _selectStage.StateController.transit(SelectStage.State.STARTGAME);
    }

    void readChapters()
    {
        JsonData root = level.LevelSerializer.loadJsonFile("chapters");
        JsonData chapters = root["chapters"];
        for (int i = 0; i < chapters.Count; ++i)
        {
            JsonData jc = chapters[i];
            Chapter chapter = new Chapter();
            chapter.id = (string)jc["id"];
            chapter.title = (string)jc["title"];
            chapter.desc = (string)jc["desc"];
            chapter.gameType = (Chapter.GameType)Enum.Parse(typeof(Chapter.GameType), (string)jc["gameType"]);
            JsonData bgs = jc["BGs"];
            for (int j = 0; j < bgs.Count; ++j)
            {
                chapter.BGs.Add((string)bgs[j]);
            }
            chapter.starCountForClear = (int)jc["starCountForClear"];
            chapter.costForUnlockNextChapter = (int)jc["costForUnlockNextChapter"];
            chapter.reward = (int)jc["reward"];
            chapter.hided = jc.Keys.Contains("hided") && (bool)jc["hided"];

            List<Chapter> list = (chapter.gameType == Chapter.GameType.Normal) ? _chapters : _contestChapters;
            chapter.index = list.Count;
            list.Add(chapter);

            JsonData stages = jc["stages"];
            for (int j = 0; j < stages.Count; ++j)
            {
                JsonData js = stages[j];
                Stage stage = new Stage();
                stage.chapter = chapter;
                stage.id = (string)js["id"];
                stage.title = (string)js["title"];
                stage.stageFile = (string)js["stageFile"];
                stage.type = (string)js["type"];
                stage.targetName = (string)js["targetName"];
                stage.index = j;
                setIndices(stage);
                chapter.stages.Add(stage);
            }
        }
    }

    void setIndices(Stage stage)
    {
        if (stage.chapter.gameType == Chapter.GameType.Normal)
        {
            stage.fullIndex = ((stage.chapter.index + 1) * 100 + stage.index + 1).ToString();
            stage.normalFullIndex = stage.fullIndex;
        }
        else
        {
            stage.fullIndex = stage.chapter.id + stage.id;
            stage.normalFullIndex = "0";
        }
    }

    void readStageProgress(Stage stage)
    {
        stage.dist = PlayerData.getStageValue(stage.chapter.id, stage.id, "Dist");
        stage.bestGrade = PlayerData.getStageValue(stage.chapter.id, stage.id, "BestGrade");
    }

    void readProgress()
    {
        List<string> hardStages = readHardStages();
        int sumOfStars = 0;
        Chapter prev = null;
        foreach (Chapter chapter in _chapters)
        {
            chapter.isUnlocked = Settings.unlockAll
                || prev == null
                || PlayerData.getChapterValue(chapter.id, "unlocked") == 1
                || (prev.isUnlocked && prev.isCleared && prev.currentStarCount >= prev.starCountForClear);

            chapter.isCleared = true;
            chapter.currentStarCount = 0;
            Stage prevStage = null;
            foreach (Stage stage in chapter.stages)
            {
                readStageProgress(stage);
                stage.isHard = hardStages.Contains(chapter.id + stage.id);
                stage.isUnlocked = Settings.unlockAll
                    || (chapter.isUnlocked && (prevStage == null || prevStage.dist == Game.maxDistValue));
                chapter.isCleared = chapter.isCleared && stage.dist == Game.maxDistValue;
                chapter.currentStarCount += stage.bestGrade;
                prevStage = stage;
            }
            sumOfStars += chapter.currentStarCount;
            prev = chapter;
        }
        PlayerData.updateSumOfStars(sumOfStars);

        foreach (Chapter chapter in _contestChapters)
        {
            foreach (Stage stage in chapter.stages)
            {
                readStageProgress(stage);
            }
        }
    }

    List<string> readHardStages()
    {
        List<string> result = new List<string>();
        JsonData hard = JsonMapper.ToObject(PlayerData.getHardStages());
        for (int i = 0; i < hard.Count; ++i)
        {
            result.Add((string)hard[i]);
        }
        return result;
    }

    /// <summary>
    /// Once a chapter is cleared with its stars, the screen is told once: the reward to give, and
    /// either that the next chapter opened (unless it was bought before) or that this was the
    /// last chapter.
    /// </summary>
    void checkChapterClear(Chapter chapter)
    {
        if (!chapter.isCleared || chapter.currentStarCount < chapter.starCountForClear)
        {
            return;
        }
        if (PlayerData.getChapterValue(chapter.id, "clearRewarded") == 1)
        {
            return;
        }
        PlayerData.setChapterValue(chapter.id, "clearRewarded", 1);

        NeedToGiveReward = chapter.reward;
        Chapter next = getChapter(chapter.index + 1);
        if (next == null)
        {
            NeedToShowLastChapterClear = true;
        }
        else if (PlayerData.getChapterValue(next.id, "unlocked") != 1)
        {
            NeedToShowChapterUnlock = true;
        }
    }
}
}
