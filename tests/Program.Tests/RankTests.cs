using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Daily stage rank, daily contest and rival. Ranks and contest leagues are kept by the server
    /// for the whole day and shared by every player on it, so each test here plays against a
    /// server stand-in of its own (in this process, as PlayTest's): what it sees is only its own
    /// players' values. Contests last a day (from midnight UTC+9); a finished contest is one the
    /// save names with an old timestamp.
    /// </summary>
    public class RankTests : PlayTest
    {
        /// <summary>
        /// A later start: the tutorial stage's Ready screen comes first until it is completed, and
        /// its back button leads to stage select.
        /// </summary>
        const string Restart = Launch + "click /Game/Ready/Inside/BackBtn\nwait 3\nclick /Game/NewFeatureNotice/Inside/Close\nwait 1\n";
        /// <summary>Three jumps up: W1S1 ends with 4 coins, W1S2 in its rival's 832 ticks.</summary>
        const string RunHigh = "wait 1\n" + ThreeJumps + "wait 25\n";
        /// <summary>One jump after a second: W1S1 ends with 8 coins.</summary>
        const string RunJumpAt1 = "wait 1\ntouch 960 280\nwait 0.3\nrelease\nwait 25\n";
        /// <summary>One jump after two seconds: W1S1 ends with 14 coins.</summary>
        const string RunJumpAt2 = "wait 2\ntouch 960 280\nwait 0.3\nrelease\nwait 25\n";

        const string Lobby = "/Game/DailyContest/Inside/ContestOpen";
        const string GradeTS = "1.3/System/DailyContest/Str/gradeTS";
        const string EndedContest = "1700000000000";

        readonly string _server;

        public RankTests()
        {
            _server = StartServer(null, "notice.json");
            Env["GAME_SERVER"] = _server;
        }

        [Fact]
        public void CompletedStagePutsItsValueListsTheTopRanksAndShowsTheNo1OnTheReadyScreen()
        {
            string output = Play(FirstRun + @"show /Game/Ready/Inside
click /Game/Ready/Inside/Start/Go
" + RunJumpAt1 + @"show /Game/DailyStageRank/Inside/Scroll
" + CompleteToStageSelect + CloseDayPopups + @"click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Back
wait 3
show /Game/Ready/Inside/DailyStageRank");

            Assert.DoesNotContain("DailyStageRank", Shown(output, "show /Game/Ready/Inside"));
            string ranks = Shown(output, "show /Game/DailyStageRank/Inside/Scroll");
            Assert.Contains("Item1\n        Rank \"<color=#ff6102>1</color>\"\n        Name \"(무명러너)\"\n        Score \"8\"", ranks);
            Assert.DoesNotContain("Item2", ranks);
            Assert.Equal("DailyStageRank\n  Top10\n  Item1\n    Name \"(무명러너)\"\n    Score \"8\"\n",
                Shown(output, "show /Game/Ready/Inside/DailyStageRank"));
        }

        [Fact]
        public void DailyRankListsTheLowestValueFirstKeepsEachPlayersBestAndTimesATimeStage()
        {
            // Player A: 8 coins, then a worse run of 4 that does not replace it.
            Play(FirstRun + "click /Game/Ready/Inside/Start/Go\n" + RunJumpAt1 + CompleteToStageSelect + CloseDayPopups
                + "click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Back\nwait 3\n"
                + "click /Game/Ready/Inside/Start/Go\n" + RunHigh);
            Directory.Delete(SaveDir, true);

            // Player B: 14 coins, then the time stage.
            string output = Play(FirstRun + "click /Game/Ready/Inside/Start/Go\n" + RunJumpAt2
                + "show /Game/DailyStageRank/Inside/Scroll/Viewport/Content\n" + CompleteToStageSelect + CloseDayPopups
                + "click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[2]/Back\nwait 3\n"
                + "click /Game/Ready/Inside/Start/Go\n" + RunHigh + "show /Game/DailyStageRank/Inside/Scroll");

            string ranks = Shown(output, "show /Game/DailyStageRank/Inside/Scroll/Viewport/Content");
            Assert.Contains("Item1\n    Rank \"<color=#ff6102>1</color>\"\n    Name \"(무명러너)\"\n    Score \"14\"", ranks);
            Assert.Contains("Item2\n    Rank \"<color=#ff8b02>2</color>\"\n    Name \"(무명러너)\"\n    Score \"8\"", ranks);
            Assert.DoesNotContain("Item3", ranks);
            Assert.Contains("Score \"00:13.00\"", Shown(output, "show /Game/DailyStageRank/Inside/Scroll"));
        }

        [Fact]
        public void ContestIsJoinedForCoinsPlayedOnBlueHeartsAndRanked()
        {
            // Three jumps up and one down before the goal: 6 coins, and after the goal the hero
            // stands on the third lane, within reach of a flier that follows him there.
            string output = Play(FirstRun + BackToStageSelect + @"click /Game/SelectStage/Inside/ChapterInfo/Contest/InfoOpen/Btn
wait 1
show " + Lobby + @"/CoinReward
click " + Lobby + @"/Gr01/Bottom/Enter
wait 3
show /Game/Ready/Inside/ContestInfo/Start/BlueHearts
click /Game/Ready/Inside/ContestInfo/Start/Go
wait 1
" + ThreeJumps + @"wait 8.3
touch 320 280
wait 0.3
release
wait 25
show /Game/DailyContestRank/Inside/Scroll/Viewport/Content
show /Game/Complete/ContestInfo/Rank
click /Game/DailyContestRank/Inside/Close
wait 1
click /Game/Complete/Back
wait 3
show /Game/Ready/Inside/ContestInfo/Start/BlueHearts");

            Assert.Contains("Coins \"3,000\\n2,000\\n1,000\\n500\"", Shown(output, "show " + Lobby + "/CoinReward"));
            Assert.Contains("[scene] GAME", After(output, "click " + Lobby + "/Gr01/Bottom/Enter"));
            Assert.Contains("Item1\n    Rank \"<color=#ff6102>1</color>\"\n    Name \"(무명러너)\"\n    Score \"6\"",
                Shown(output, "show /Game/DailyContestRank/Inside/Scroll/Viewport/Content"));
            Assert.Contains("Ordinal \"1위\"", Shown(output, "show /Game/Complete/ContestInfo/Rank"));
            Assert.Single(Shown(output, "wait 25").Split('\n'), line => line.Contains("itemType=earncoin"));
            Assert.Equal("BlueHearts\n  1\n  2\n", Shown(output, "show /Game/Ready/Inside/ContestInfo/Start/BlueHearts"));
            Assert.StartsWith("Gr01", Saved(GradeTS));
            Assert.Equal("2", Saved("1.3/System/BlueHeart/Count"));
            Assert.Equal("1230", Saved("1.3/Player/VillageCoins"));
        }

        [Fact]
        public void ContestRefusesALeagueWithoutItsTicketAndTheRunnersLeagueShortOfCoins()
        {
            Play(FirstRun + BackToStageSelect);
            Store(("1.3/Player/VillageCoins", 100));

            string output = Play(Restart + @"click /Game/SelectStage/Inside/ChapterInfo/Contest/InfoOpen/Btn
wait 1
click " + Lobby + @"/Tabs/Gr02
wait 1
show " + Lobby + @"/Gr02/Bottom
click " + Lobby + @"/Gr02/Bottom/Enter
wait 1
click " + Lobby + @"/Tabs/Gr01
wait 1
click " + Lobby + @"/Gr01/Bottom/Enter
wait 1
show /Game/BuyCoins");

            Assert.Equal("Bottom\n  EnterDisable\n    Text \"루키티켓 필요\"\n  Rank\n", Shown(output, "show " + Lobby + "/Gr02/Bottom"));
            Assert.Contains("is not active", After(output, "click " + Lobby + "/Gr02/Bottom/Enter"));
            Assert.Contains("Desc \"200 코인이 부족합니다", Shown(output, "show /Game/BuyCoins"));
            Assert.DoesNotContain("[scene] GAME", After(output, "click " + Lobby + "/Gr01/Bottom/Enter"));
            Assert.Null(Saved(GradeTS));
            Assert.Equal("100", Saved("1.3/Player/VillageCoins"));
        }

        [Fact]
        public void FirstInTheProLeagueGetsTenTrophiesAndTheFirstPrizeOnceAndATicketJoinsItsLeague()
        {
            Play(FirstRun + BackToStageSelect);
            EndedEntry("Gr03" + EndedContest);
            Store(("1.3/System/DailyContest/Int/crw1", 3000), ("1.3/System/DailyContest/Int/ticketGr02", 1));

            string output = Play(Restart + @"show /Game/DailyContest/Inside/ContestResult/Desc
show /Game/ResourceConfirm/Inside/Desc
click /Game/ResourceConfirm/Inside
click /Game/DailyContestRank/Inside/Close
wait 1
click /Game/DailyContest/Inside/ContestResult
wait 1
show /Game/SelectStage/Inside/ChapterInfo/Contest/Count
click /Game/SelectStage/Inside/ChapterInfo/Contest/InfoOpen/Btn
wait 1
click " + Lobby + @"/Gr02/Bottom/Enter
wait 3
show /Game/Ready/Inside/ContestInfo/Title");

            Assert.Equal("Desc\n  RankText \"최종 순위 1위\"\n  RewardText \"트로피 10개 획득\"\n  RewardCoinText \"코인 3,000 획득\"\n",
                Shown(output, "show /Game/DailyContest/Inside/ContestResult/Desc"));
            Assert.Contains("코인 3,000", Shown(output, "show /Game/ResourceConfirm/Inside/Desc"));
            Assert.Equal("Count \"10\"\n", Shown(output, "show /Game/SelectStage/Inside/ChapterInfo/Contest/Count"));
            Assert.Contains("\"루키리그 대회\"", Shown(output, "show /Game/Ready/Inside/ContestInfo/Title"));
            Assert.StartsWith("Gr02", Saved(GradeTS));
            Assert.Equal("0", Saved("1.3/System/DailyContest/Int/ticketGr02"));
            Assert.Equal("4500", Saved("1.3/Player/VillageCoins"));

            output = Play(Restart + "show /Game/DailyContest\nshow /Game/SelectStage/Inside/ChapterInfo/Contest/Count");
            Assert.DoesNotContain("ContestResult", Shown(output, "show /Game/DailyContest"));
            Assert.Equal("Count \"10\"\n", Shown(output, "show /Game/SelectStage/Inside/ChapterInfo/Contest/Count"));
            Assert.Equal("10", Saved("1.3/System/DailyContest/Int/contestPoint"));
            Assert.Equal("4500", Saved("1.3/Player/VillageCoins"));
        }

        /// <summary>
        /// A run in the rival's own time gets its lose chat: Game compares the countdown of the
        /// tick before the finish with the recorded count of ticks.
        /// </summary>
        [Fact]
        public void RivalReplaysItsRecordedRunAndSpeaksBeforeAndAfterTheRace()
        {
            string output = Play(FirstRun + "click /Game/Ready/Inside/Start/Go\n" + RunHigh + CompleteToStageSelect + CloseDayPopups
                + "click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[2]/Back\nwait 3\n"
                + "show /Entities/HeroEntity(Clone)[2]/Chat\nclick /Game/Ready/Inside/Start/Go\n" + RunHigh
                + "show /Entities/HeroEntity(Clone)[2]/Chat/Canvas/Bubble/Text");

            Assert.Contains("Text \"나랑 시합하자!\"", Shown(output, "show /Entities/HeroEntity(Clone)[2]/Chat"));
            string chat = Shown(output, "show /Entities/HeroEntity(Clone)[2]/Chat/Canvas/Bubble/Text");
            Assert.Contains(logic.Text.timeLoseChat, line => chat == "Text \"" + line.Replace("\n", "\\n") + "\"\n");
        }

        /// <summary>
        /// Makes the save's joined contest entry gradeTS, an entry of a contest that has ended, in
        /// which this player put the only (so the first) value.
        /// </summary>
        void EndedEntry(string gradeTS)
        {
            JsonObject put = new JsonObject
            {
                ["srid"] = Saved("1.3/Player/SRID"), ["gradeTS"] = gradeTS, ["type"] = "coin",
                ["value"] = 99990, ["points"] = 10, ["elapsedSeq"] = 900, ["userName"] = "(무명러너)", ["userHero"] = 1,
            };
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("x-api-key", "YOUR_API_KEY");
                client.PostAsync(_server + "/prod/dc/putvalue", new StringContent(put.ToJsonString(), Encoding.UTF8)).Result.EnsureSuccessStatusCode();
            }
            Store((GradeTS, gradeTS));
        }
    }
}
