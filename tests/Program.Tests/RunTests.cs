/*
 * Drives the game through text command scripts to check the Ready screen, runs on a stage, losing
 * lives, pausing and the shop between stages. Each test joins the fragments declared at the top of
 * the class into one script and hands it to Play. It then checks the sections that Shown picks out
 * of the returned output and the keys that Saved reads back. Store sets saved keys before a later
 * Play with Launch, so a run can begin with a chosen number of hearts, coins, diamonds or cleared
 * stages. The waits in the fragments are timed to the stage layouts in the class summary, so
 * changing one moves where the hero is when the next command runs.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Jobs 5 to 9: the Ready screen, a run on a stage, death, pause and the interstage shop.
    /// The first world's first stage (W1S1) runs on lane 1 into a hole at unit 30; one jump up
    /// before it and one more before the second lane's hole at unit 88 reach the end.
    /// </summary>
    public class RunTests : PlayTest
    {
        /// <summary>
        /// Every fragment begins with a newline so that it can be appended to any script, including
        /// after another fragment.
        /// </summary>
        const string Go = "\nclick /Game/Ready/Inside/Start/Go";
        /// <summary>
        /// A tap and release at x 960 jumps up a lane. Down taps at x 320, on the same height, and
        /// drops a lane, as DownDropsALaneAndADoubleJumpClimbsTwo relies on.
        /// </summary>
        const string Up = "\ntouch 960 280\nrelease";
        const string Down = "\ntouch 320 280\nrelease";
        /// <summary>
        /// In a run this leaves the Pause popup open, because the Restart, Resume and Exit clicks
        /// that follow it find the popup. On the Ready screen it raises nothing.
        /// </summary>
        const string ToBackground = "\npause\nresume\nwait 1";
        /// <summary>
        /// The first jump comes 1.75 s after Go and clears lane 1's hole at unit 30. The second
        /// comes 6.55 s later and clears lane 2's hole at unit 88. The last 8.8 s carry the hero to
        /// the end and the Complete screen.
        /// </summary>
        const string ClearW1S1 = Go + "\nwait 1.75" + Up + "\nwait 6.55" + Up + "\nwait 8.8";

        /// <summary>
        /// n counts from 1 on the first page of stage select: index [2] opens "Stage 2" in the
        /// stage select tests. The 3 s wait covers the scene load.
        /// </summary>
        static string Stage(int n)
        {
            return "\nclick /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[" + n + "]/Back\nwait 3";
        }

        /// <summary>
        /// Counts by splitting on the whole text. k occurrences give k + 1 pieces, so three
        /// "[scene] GAME\n" lines give 4 pieces and a count of 3.
        /// </summary>
        static int Count(string output, string text)
        {
            return output.Split(text).Length - 1;
        }

        // Job 5

        [Fact]
        public void GoSpendsAPlayHeartAndTheReservedBoostFromStock()
        {
            // The run goes on for about 1.75 s after Go before the pause and restart, long enough
            // to pass the eight coins noted below. The save is read after the restart, so what Go
            // spent and what the run picked up must already be stored by then. Ready is shown 1 s
            // after Go to check that it has closed.
            string output = Play(FirstRun + "\nshow /Game/Ready/Inside\nclick /Game/BoostShop/Inside/boostDoubleCoins\nshow /Game/BoostShop/Inside"
                + Go + "\nwait 1\nshow /Game/Ready\nwait 0.75" + ToBackground + "\nclick /Game/Pause/Inside/Restart\nwait 3");
            // The hearts read 7 here, before Go takes one, which matches the 6 saved afterwards.
            string ready = Shown(output, "show /Game/Ready/Inside");
            Assert.Contains("Stage \"Stage 1\"", ready);
            Assert.Contains("황금코인 32개 모으기", ready);
            Assert.Contains("HeartCountText \"남은 하트 : 7\"", ready);
            Assert.Contains("boostDoubleCoins\n    Check", Shown(output, "show /Game/BoostShop/Inside"));
            Assert.Equal("", Shown(output, "show /Game/Ready"));
            // One of 7 hearts is spent. The reserved double coins boost drops to 2, while the
            // shield, which was not reserved, keeps its 3, so Go takes only the reserved boost.
            Assert.Equal("6", Saved("1.3/System/PlayHeartsCount"));
            Assert.Equal("2", Saved("1.3/Player/Boost/boostDoubleCoins/Amount"));
            Assert.Equal("3", Saved("1.3/Player/Boost/boostShield/Amount"));
            // The eight coins before unit 26 are worth 5 each, doubled.
            Assert.Equal("80", Saved("1.3/Player/VillageCoins"));
        }

        [Fact]
        public void OutOfPlayHeartsGoIsOffAndHeartsComeByDiamondsByAnAdOrByWaiting()
        {
            // After the first run, Store sets zero hearts and a refill timer started 60 s ago. The
            // 121 s case below shows the timer has run out by then, so here about 60 s remain.
            Play(FirstRun);
            // Wall-clock seconds taken from UTC ticks. The stored start time is compared in the
            // same unit, or the 60 s window below would not hold.
            long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            Store(("1.3/System/PlayHeartsCount", 0), ("1.3/System/PlayHeartsRefillingNow", 1), ("1.3/System/PlayHeartsRefillStartTime", (now - 60).ToString()));
            // With no hearts the Go click has to fail. Buy in the Refill panel then refills the
            // hearts with diamonds.
            string output = Play(Launch + "wait 3" + "\nshow /Game/Ready/Inside/Refill" + Go
                + "\nclick /Game/Ready/Inside/Refill/Buy\nwait 1\nshow /Game/Ready/Inside/Start");
            // 60 s of the timer were left, less the seconds of wall clock the play took.
            Match left = Regex.Match(Shown(output, "show /Game/Ready/Inside/Refill"), "DisabledGo\n    Text \"([0-9]+)초 후 \\+5\"");
            // The lower bound falls by each whole second spent since now was read. If the play
            // took 3 s, any value from 57 to 60 passes.
            Assert.InRange(int.Parse(left.Groups[1].Value), 60 - (DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - now), 60);
            Assert.Contains("click: /Game/Ready/Inside/Start/Go is not interactable", output);
            Assert.Contains("HeartCountText \"남은 하트 : 7\"", Shown(output, "show /Game/Ready/Inside/Start"));
            // The diamond refill brings 0 hearts up to 7. Diamonds end at 5, down from the 15 that
            // the diamond arithmetic in AfterNextTheFollowingStageOffersThreeBoostsBoughtWithCoins
            // starts from.
            Assert.Equal("7", Saved("1.3/System/PlayHeartsCount"));
            Assert.Equal("5", Saved("1.3/Player/Diamonds"));

            // An ad watched to the end gives its 7 hearts.
            Store(("1.3/System/PlayHeartsCount", 0));
            // With 0 hearts the Refill panel is up again, so FreeHeart can be clicked right after
            // the 3 s launch wait.
            Play(Launch + "wait 3" + "\nclick /Game/Ready/Inside/Refill/FreeHeart\nwait 1");
            Assert.Equal("7", Saved("1.3/System/PlayHeartsCount"));

            // The refill timer started 121 s ago has run out by the next visit: 5 hearts.
            long started = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - 121;
            // 121 s is one second past the period implied by the first case, so the timer has
            // surely ended by the time the game launches.
            Store(("1.3/System/PlayHeartsCount", 0), ("1.3/System/PlayHeartsRefillingNow", 1),
                ("1.3/System/PlayHeartsRefillStartTime", started.ToString()));
            output = Play(Launch + "wait 3" + "\nshow /Game/Ready/Inside/Start");
            Assert.Contains("HeartCountText \"남은 하트 : 5\"", Shown(output, "show /Game/Ready/Inside/Start"));
            // Besides the 5 hearts added to 0, finishing the timer clears the refilling flag.
            Assert.Equal("0", Saved("1.3/System/PlayHeartsRefillingNow"));
        }

        [Fact]
        public void ABoostOutOfStockCostsCoinsAndTappingItAgainCancelsIt()
        {
            Play(FirstRun + "\nclick /Game/Ready/Inside/BackBtn\nwait 3");
            // Both boost stocks are emptied and coins set to 300, so every boost now costs coins:
            // double coins 200, shield 1,000.
            Store(("1.3/Player/Boost/boostDoubleCoins/Amount", 0), ("1.3/Player/Boost/boostShield/Amount", 0),
                ("1.3/Player/VillageCoins", 300));
            // The shield, at 1,000 against 300, opens the BuyCoins popup with the shortfall.
            // Double coins is tapped twice, to reserve and then cancel, and is shown unchecked. It
            // is tapped a third time before Go.
            string output = Play(Launch + "wait 3" + "\nshow /Game/BoostShop/Inside"
                + "\nclick /Game/BoostShop/Inside/boostShield\nwait 1\nshow /Game/BuyCoins/Inside/Desc\nclick /Game/BuyCoins/Inside/Close\nwait 1"
                + "\nclick /Game/BoostShop/Inside/boostDoubleCoins\nclick /Game/BoostShop/Inside/boostDoubleCoins\nshow /Game/BoostShop/Inside/boostDoubleCoins"
                + "\nclick /Game/BoostShop/Inside/boostDoubleCoins" + Go + "\nwait 1");
            string shop = Shown(output, "show /Game/BoostShop/Inside");
            Assert.Contains("boostDoubleCoins\n    Coins\n      Count \"200\"", shop);
            Assert.Contains("boostShield\n    Coins\n      Count \"1,000\"", shop);
            Assert.Contains("700 코인이 부족합니다", Shown(output, "show /Game/BuyCoins/Inside/Desc"));
            Assert.DoesNotContain("Check", Shown(output, "show /Game/BoostShop/Inside/boostDoubleCoins"));
            // 300 − 200 = 100: only the last reservation is charged, since the cancelling tap
            // leaves no charge. The stock stays 0 because Go uses the boost that was bought.
            Assert.Equal("100", Saved("1.3/Player/VillageCoins"));
            Assert.Equal("0", Saved("1.3/Player/Boost/boostDoubleCoins/Amount"));
        }

        // Job 6

        [Fact]
        public void ReachingTheEndGradesTheStageBanksItsCoinsAndSavesDistanceAndCollections()
        {
            // Clears W1S1 and shows Complete. It then plays the double-coins ad and shows the coin
            // count again.
            string output = Play(FirstRun + ClearW1S1 + "\nshow /Game/Complete\nclick /Game/Complete/CompleteInfo/AdDoubleBtn\nwait 1\nshow /Game/Complete/CompleteInfo/Coin");
            string complete = Shown(output, "show /Game/Complete");
            // 24 of the stage's 32 gold coins were taken, at 5 each: 24 × 5 = 120.
            Assert.Contains("Result \"24/32\"", complete);
            Assert.Contains("Count \"120\"", complete);
            Assert.Contains("\n  Next\n", complete);
            // The ad watched to the end doubles the stage's coins.
            Assert.Contains("Count \"240\"", Shown(output, "show /Game/Complete/CompleteInfo/Coin"));
            Assert.Equal("2", Saved("1.3/Player/Chapter/W1/S1/BestGrade"));
            // A stage's end is saved as 10000, the value the other tests Store to mark a stage
            // finished.
            Assert.Equal("10000", Saved("1.3/Player/Chapter/W1/S1/Dist"));
            Assert.Equal("240", Saved("1.3/Player/VillageCoins"));
            // The collection tally counts the 24 coin items picked up, not their 240 value.
            Assert.Equal("24", Saved("1.3/CLTD/I/coin"));
        }

        [Fact]
        public void DownDropsALaneAndADoubleJumpClimbsTwo()
        {
            // Up to lane 2 over the first hole, then down onto lane 1's second hole (unit 76).
            string output = Play(FirstRun + Go + "\nwait 1.5" + Up + "\nwait 5" + Down + "\nwait 2.5\nshow /Game/Continue/Inside/Continue/Title"
                + "\nclick /Game/Continue/Inside/BackBtn\nwait 3"
                + Go + "\nwait 1.5" + Up + "\nwait 0.15" + Up + "\nwait 14\nshow /Game/Continue\nshow /Game/Complete/CompleteInfo/Result");
            // The first run falls into lane 1's second hole and opens the first of two continues.
            Assert.Equal("Title \"이어달리기(1/2)\"\n", Shown(output, "show /Game/Continue/Inside/Continue/Title"));
            // In the second run two Ups 0.15 s apart climb two lanes at once. From there the run
            // reaches the end with no continue popup and takes 10 of the 32 coins.
            Assert.Equal("", Shown(output, "show /Game/Continue"));
            Assert.Contains("Result \"10/32\"", Shown(output, "show /Game/Complete/CompleteInfo/Result"));
        }

        [Fact]
        public void ATrapCostsALifeUnlessTheShieldBoostTakesTheHit()
        {
            // On lane 2 the hero falls through its hole (unit 88) onto lane 1's trap (unit 94).
            string output = Play(FirstRun + Go + "\nwait 1.5" + Up + "\nwait 11\nshow /Game/Continue/Inside/Continue/Title"
                + "\nclick /Game/Continue/Inside/BackBtn\nwait 3"
                + "\nclick /Game/BoostShop/Inside/boostShield" + Go + "\nwait 1.5" + Up + "\nwait 14\nshow /Game/Continue\nshow /Game/Complete/CompleteInfo/Result");
            // Without a boost, the trap under lane 2's hole takes a life and the first of two
            // continues opens.
            Assert.Equal("Title \"이어달리기(1/2)\"\n", Shown(output, "show /Game/Continue/Inside/Continue/Title"));
            Assert.Equal("", Shown(output, "show /Game/Continue"));
            // With the shield reserved, the same route reaches the end and takes 26 coins.
            Assert.Contains("Result \"26/32\"", Shown(output, "show /Game/Complete/CompleteInfo/Result"));
            // The shield stock goes from 3 to 2 on Go.
            Assert.Equal("2", Saved("1.3/Player/Boost/boostShield/Amount"));
        }

        [Fact]
        public void ThePetsSwordKillsMonstersAndTheyDropTheirItems()
        {
            // W1S4: slimes at units 20 and 26 of lane 1; the first drops a coin when it dies.
            Play(FirstRun);
            // Marking W1's stages 1 to 3 finished opens stage 4, where the slimes are.
            Store(("1.3/Player/Chapter/W1/S1/Dist", 10000), ("1.3/Player/Chapter/W1/S2/Dist", 10000), ("1.3/Player/Chapter/W1/S3/Dist", 10000));
            // Pausing and restarting 2.5 s into the run stores the collections gathered so far.
            Play(Launch + "wait 3" + Stage(4) + Go + "\nwait 2.5" + ToBackground + "\nclick /Game/Pause/Inside/Restart\nwait 3");
            // Both slimes die, so the count is 2. Only the first dropped a coin, so the coin tally
            // is 1.
            Assert.Equal("2", Saved("1.3/CLTD/M/SlimeBasic"));
            Assert.Equal("1", Saved("1.3/CLTD/I/coin"));
        }

        // Job 7

        [Fact]
        public void OutOfLivesTheContinuePopupEndsInAGameOverThatRestartsTheStage()
        {
            // The first run dies about 4 s in at lane 1's hole, and the popup is left until its
            // count-down runs out. The second run dies the same way, and this time BackBtn
            // declines the continue.
            string output = Play(FirstRun + Go + "\nwait 4\nshow /Game/Continue/Inside\nwait 8\nshow /Game/Ready/Inside/Start"
                + Go + "\nwait 4\nclick /Game/Continue/Inside/BackBtn\nwait 3\nshow /Game/Ready/Inside");
            string popup = Shown(output, "show /Game/Continue/Inside");
            Assert.Contains("Free", popup);
            Assert.Contains("Title \"이어달리기(1/2)\"", popup);
            // The popup opens with a free continue, the first of two, and its count reads 5.
            Assert.Contains("Count \"5\"", popup);
            // The count-down ran out: game over, and the stage starts again at its Ready screen.
            Assert.Contains("HeartCountText \"남은 하트 : 6\"", Shown(output, "show /Game/Ready/Inside/Start"));
            // Declined: the same.
            Assert.Contains("HeartCountText \"남은 하트 : 5\"", Shown(output, "show /Game/Ready/Inside"));
            // GAME loads three times: on the first launch, after the count-down's game over, and
            // after the decline.
            Assert.Equal(3, Count(output, "[scene] GAME\n"));
            // PrevDist keeps how far the failed run got. It is above zero because the hero died
            // past the start.
            Assert.True(int.Parse(Saved("1.3/Player/Chapter/W1/S1/PrevDist")) > 0);
        }

        [Fact]
        public void InTheSecondWorldAContinueCostsDiamondsAndWithoutThemTheShopIsOffered()
        {
            // World 2 is unlocked and set as the last played chapter, so Stage(1) opens W2S1. One
            // diamond pays for exactly one continue here, as the drop from 1 to 0 shows.
            Play(FirstRun);
            Store(("1.3/Player/Chapter/W1/S1/Dist", 10000), ("1.3/Player/Chapter/W2/unlocked", 1), ("1.3/Player/LastPlayedChapterIndex", 1),
                ("1.3/Player/Diamonds", 1));
            // W2S1: a hole on lane 1 at unit 20.
            string dying = Launch + "wait 3" + Stage(1) + Go + "\nwait 2\nshow /Game/Continue/Inside/Continue\nclick /Game/Continue/Inside/Continue\nwait 1";
            string output = Play(dying + "\nshow /Game/Continue");
            Assert.Contains("Diamond\n    Cnt \"1\"", Shown(output, "show /Game/Continue/Inside/Continue"));
            Assert.Equal("", Shown(output, "show /Game/Continue"));
            Assert.Equal("0", Saved("1.3/Player/Diamonds"));

            // The first play spent the only diamond, and the save carries over between plays, so
            // the same script now reaches LackOfDiamondsConfirm.
            output = Play(dying + "\nshow /Game/LackOfDiamondsConfirm\nwait 6\nshow /Game/Continue/Inside/Count");
            Assert.Contains("LackOfDiamondsConfirm\n  Inside", Shown(output, "show /Game/LackOfDiamondsConfirm"));
            // The count-down stopped: no game over while the player may go to the shop.
            Assert.Contains("Count \"5\"", Shown(output, "show /Game/Continue/Inside/Count"));
        }

        // Job 8

        [Fact]
        public void GoingToTheBackgroundInARunRaisesThePausePopupWhoseExitLeavesTheStage()
        {
            // Pauses 1 s into the run and then takes Exit.
            string output = Play(FirstRun + Go + "\nwait 1" + ToBackground + "\nshow /Game/Pause/Inside\nclick /Game/Pause/Inside/Exit\nwait 3");
            string pause = Shown(output, "show /Game/Pause/Inside");
            Assert.Contains("Resume", pause);
            Assert.Contains("Restart", pause);
            Assert.Contains("Exit", pause);
            // Exit loads the SELECTSTAGE scene.
            Assert.Contains("[scene] SELECTSTAGE\n", After(output, "click /Game/Pause/Inside/Exit"));
            // Exit also stores the run's distance so far in PrevDist.
            Assert.True(int.Parse(Saved("1.3/Player/Chapter/W1/S1/PrevDist")) > 0);
        }

        [Fact]
        public void PausedTheRunStandsStillResumeGoesOnAndRestartStartsAgain()
        {
            // The pause is tried first on the Ready screen, then in a run. The run stays paused
            // for 10 s, long enough to reach the hole had it been moving. Resume is followed by 4
            // s of running, which ends at the hole. The continue is declined, a new run starts,
            // and it is paused and restarted.
            string output = Play(FirstRun + ToBackground + "\nshow /Game/Pause"
                + Go + "\nwait 1" + ToBackground + "\nwait 10\nshow /Game/Continue"
                + "\nclick /Game/Pause/Inside/Resume\nwait 4\nshow /Game/Pause\nshow /Game/Continue/Inside/Continue/Title"
                + "\nclick /Game/Continue/Inside/BackBtn\nwait 3" + Go + "\nwait 1" + ToBackground + "\nclick /Game/Pause/Inside/Restart\nwait 3\nshow /Game/Ready/Inside/Start");
            // Not in a run (the Ready screen): no pause popup.
            Assert.Equal("", Shown(output, "show /Game/Pause", 1));
            // No Continue after 10 s paused, so the run did not move, although running it reaches
            // the hole within the 4 s after Resume.
            Assert.Equal("", Shown(output, "show /Game/Continue"));
            Assert.Equal("", Shown(output, "show /Game/Pause"));
            Assert.Equal("Title \"이어달리기(1/2)\"\n", Shown(output, "show /Game/Continue/Inside/Continue/Title"));
            // 7 hearts less the two Go clicks leaves 5, so Restart spends none.
            Assert.Contains("HeartCountText \"남은 하트 : 5\"", Shown(output, "show /Game/Ready/Inside/Start"));
            // GAME loads three times: on the first launch, after the declined continue, and on
            // Restart.
            Assert.Equal(3, Count(output, "[scene] GAME\n"));
        }

        /// <summary>
        /// In this process, so that the scene can be looked at: the hero fades in as the stage
        /// shows, and a restart hands the effects preloaded for the stage back to their pools.
        /// </summary>
        [Fact]
        public void TheHeroFadesInAndARestartReusesTheEffectsPreloadedForTheStage()
        {
            // Starts the game inside this process rather than through Play, so that
            // GameObject.Find can reach the live scene. run sends the script to the game one
            // command line at a time and drops empty lines.
            Example.Program.start(SaveDir, StartServer(null, "notice.json"), null);
            Action<string> run = commands => { foreach (string line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries)) Example.Program.run(line); };
            Func<float> alpha = () => GameObject.Find("/Entities/HeroEntity(Clone)").GetComponent<SpriteRenderer>().color.a;
            run(FirstRun);
            // The number of objects under /Effects once the first stage is loaded, including those
            // preloaded for it.
            int effects = GameObject.Find("/Effects").transform.childCount;

            run(Go + "\nwait 1" + ToBackground + "\nclick /Game/Pause/Inside/Restart\nwait 3");
            // The count is the same after a restart, so the stage's effects went back to their
            // pools and were not made again.
            Assert.Equal(effects, GameObject.Find("/Effects").transform.childCount);
            // 3 s after Restart the hero is part way through its fade in. 2 s later it is fully
            // opaque.
            Assert.InRange(alpha(), 0.01f, 0.99f);
            run("wait 2");
            Assert.Equal(1f, alpha());
        }

        // Job 9

        [Fact]
        public void AfterNextTheFollowingStageOffersThreeBoostsBoughtWithCoins()
        {
            // Clears W1S1, closes the DailyStageRank popup and takes Next into W1S2. Item1 of the
            // interstage shop is bought through ShopBuy, and its shortfall is covered from
            // BuyCoins.
            string output = Play(FirstRun + ClearW1S1 + "\nwait 6\nclick /Game/DailyStageRank/Inside/Close\nwait 1\nclick /Game/Complete/Next\nwait 5"
                + "\nshow /Game/Ready\nshow /Game/InterstageShop/InterstageShop\nclick /Game/InterstageShop/InterstageShop/Item1\nwait 1"
                + "\nclick /Game/ShopBuy/ShopBuy/Buy\nwait 1\nshow /Game/BuyCoins/Inside/Desc\nclick /Game/BuyCoins/Inside/Buy\nwait 2\nshow /Game/InterstageShop");
            Assert.Contains("[GameAnalytics stand-in] Progression Start W1:S2", output);
            // After Next the interstage shop opens in place of the Ready screen.
            Assert.Equal("", Shown(output, "show /Game/Ready"));
            // In the shown text each item's name is on the line after its "  ItemN" heading, and
            // its price is on the line after that.
            string[] lines = Shown(output, "show /Game/InterstageShop/InterstageShop").Split('\n');
            string[] names = new string[3];
            int price = 0;
            for (int i = 0; i < 3; ++i)
            {
                int at = Array.IndexOf(lines, "  Item" + (i + 1));
                Assert.True(at > 0, "no Item" + (i + 1));
                names[i] = lines[at + 1];
                Assert.Contains(names[i], new[] { "    Name \"하트\"", "    Name \"하트 2개\"", "    Name \"코인 2배\"", "    Name \"자석\"", "    Name \"무적\"" });
                // Only the first item's price is read. The indented label and the quotes are
                // removed before parsing.
                if (i == 0) price = int.Parse(lines[at + 2].Replace("    Coin \"", "").Trim('"'));
            }
            // All three offered names are different.
            Assert.Equal(3, new System.Collections.Generic.HashSet<string>(names).Count);
            // 120 coins from W1S1: the shortfall is bought with diamonds (100 coins each), then
            // the boost, which leaves 20.
            Assert.Contains((price - 120) + " 코인이 부족합니다", Shown(output, "show /Game/BuyCoins/Inside/Desc"));
            Assert.Equal("", Shown(output, "show /Game/InterstageShop"));
            Assert.Equal("20", Saved("1.3/Player/VillageCoins"));
            // (price − 100) / 100 diamonds are spent, using integer division. For a price of 300:
            // 2 diamonds leave 13 of 15, and 120 + 200 − 300 = 20 coins.
            Assert.Equal((15 - (price - 100) / 100).ToString(), Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void AFollowingStageCountsItsOwnCoinsDistanceAndCollections()
        {
            // Starts W1S2 from the interstage shop's Go, then pauses and restarts about 1.2 s in.
            Play(FirstRun + ClearW1S1 + "\nwait 6\nclick /Game/DailyStageRank/Inside/Close\nwait 1\nclick /Game/Complete/Next\nwait 5"
                + "\nclick /Game/InterstageShop/InterstageShop/Go\nwait 0.2" + ToBackground + "\nclick /Game/Pause/Inside/Restart\nwait 3");
            // W1S1's totals are unchanged, so the short W1S2 run added no coins and no coin items.
            Assert.Equal("120", Saved("1.3/Player/VillageCoins"));
            Assert.Equal("24", Saved("1.3/CLTD/I/coin"));
            // W1S2 gets its own distance, below the 10000 of a finished stage.
            Assert.True(int.Parse(Saved("1.3/Player/Chapter/W1/S2/Dist")) < 10000);
        }
    }
}
