/*
 * Drives the title, intro, first hero pick and stage select through text command scripts, and
 * checks screens, scene loads and saved keys. Tests reach stage select through the base class's
 * FirstRun and RunFirstStage fragments. They set progress with Store before a Play with Launch,
 * and the save carries over from one Play to the next within a test. Screen reads back a shown
 * path, and its index picks the nth show when a script shows the same path more than once. The
 * event-stage test points the game at a second local server, which _eventServer starts.
 */
using System;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The first run (intro pages, first hero pick), stage select, notices and the attendance book.
    /// </summary>
    public class SelectStageTests : PlayTest
    {
        /// <summary>
        /// Paths into the stage select UI. Stages needs an index such as [1] appended, counting
        /// from 1.
        /// </summary>
        const string Inside = "/Game/SelectStage/Inside";
        const string Stages = Inside + "/Scroll/Viewport/Content/Page1/StageItem(Clone)";
        const string Notice = Inside + "/ChapterInfo/Notice";

        /// <summary>
        /// Lazy starts the event notice server on first use only, once for the class.
        /// </summary>
        static readonly Lazy<string> _eventServer = new Lazy<string>(() => StartServer(null, "notice-event.json"));

        [Fact]
        public void IntroPagesTurnOnEachTapAndTheLastPageOrTheBackKeyGoesToTheHeroShop()
        {
            // Waits out the title, taps to start and then taps through the intro, showing it three
            // times along the way. Skip appears on the first two shows and not the third. Only the
            // last tap loads HEROSHOP.
            string output = Play(@"wait 3
touch 640 360
release
wait 2
show /Game/Intro/Inside
click /Game/Intro/Inside
click /Game/Intro/Inside
click /Game/Intro/Inside
click /Game/Intro/Inside
show /Game/Intro/Inside
click /Game/Intro/Inside
show /Game/Intro/Inside
click /Game/Intro/Inside
wait 2");
            Assert.Contains("Skip", Screen(output, "/Game/Intro/Inside", 1));
            Assert.Contains("Skip", Screen(output, "/Game/Intro/Inside", 2));
            Assert.DoesNotContain("Skip", Screen(output, "/Game/Intro/Inside", 3));
            // No HEROSHOP line appears before the last click, so the earlier taps only turned
            // pages.
            Assert.DoesNotContain("[scene] HEROSHOP", output.Substring(0, output.LastIndexOf("> click /Game/Intro/Inside\n")));
            Assert.Contains("[scene] HEROSHOP\n", After(output, "click /Game/Intro/Inside"));

            // A fresh script from the start shows that the back key on the intro also goes to the
            // hero shop.
            output = Play(@"wait 3
touch 640 360
release
wait 2
back
wait 2");
            Assert.Contains("[scene] HEROSHOP\n", After(output, "back"));
        }

        [Fact]
        public void FirstPickOffersEveryHeroFreeWithNoWayBackAndKeepsOnlyTheConfirmedHero()
        {
            string output = Play(ToFirstPick + @"
show /Game/HeroShop/Inside/BackBtn
click /Game/HeroShop/Inside/Slots/Slot3
show /Game/HeroShop/Inside/Selected/Status
click /Game/HeroShop/Inside/Selected/Status/Decide
wait 1
click /Game/BuyHeroConfirm/Inside/Close
wait 1
back
wait 1
show /Game/YesNo/Inside/Desc
click /Game/YesNo/Inside/No
wait 1
click /Game/HeroShop/Inside/Slots/Slot2
click /Game/HeroShop/Inside/Selected/Status/Decide
wait 1
show /Game/BuyHeroConfirm/Inside/Buy
click /Game/BuyHeroConfirm/Inside/Buy/Ok
wait 3");
            // An empty BackBtn means the first hero pick offers no way back.
            Assert.Equal("", Screen(output, "/Game/HeroShop/Inside/BackBtn"));
            Assert.Equal("Status\n  Decide", Screen(output, "/Game/HeroShop/Inside/Selected/Status"));
            // The back key raises yesnoPopup text 8, and No keeps the player in the shop.
            Assert.Contains(Shown(logic.Text.yesnoPopup[8]), Screen(output, "/Game/YesNo/Inside/Desc"));
            Assert.Equal("Buy\n  Ok", Screen(output, "/Game/BuyHeroConfirm/Inside/Buy"));
            Assert.Contains("[scene] SELECTSTAGE\n", After(output, "click /Game/BuyHeroConfirm/Inside/Buy/Ok"));
            // Only the hero confirmed through Buy/Ok is saved and owned. The other two stay at 0,
            // including the one whose confirm was closed.
            Assert.Equal("2", Saved("1.3/Player/Hero"));
            Assert.Equal("1", Saved("1.3/Player/OwnedHero/SG"));
            Assert.Equal("0", Saved("1.3/Player/OwnedHero/TK"));
            Assert.Equal("0", Saved("1.3/Player/OwnedHero/DT"));
        }

        [Fact]
        public void StageSelectStartsTheFirstStageItselfUntilItIsRunToTheEnd()
        {
            // Right after the first run, a launch passes stage select and loads GAME for stage 1
            // by itself.
            Play(FirstRun);
            string output = Play(Launch);
            Assert.Contains("[scene] SELECTSTAGE\n", output);
            Assert.Contains("[scene] GAME\n", output);

            // Once stage 1 has been run to the end, a launch stops at stage select.
            Play(Launch + "\n" + RunFirstStage);
            output = Play(Launch + "\nwait 3");
            Assert.Contains("[scene] SELECTSTAGE\n", output);
            Assert.DoesNotContain("[scene] GAME\n", output);
        }

        [Fact]
        public void StageSelectShowsTheChaptersAndStagesWithTheirLocksAndStartsAnOpenStage()
        {
            string output = Play(FirstRun + "\n" + RunFirstStage + @"
show /Game/SelectStage/Inside/SelectChapter/Back/Scroll/Viewport/Content
show /Game/SelectStage/Inside/ChapterInfo/StarStatus
show /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Stars/Dist
show /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[2]
show /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[3]/Locked
show /Game/SelectStage/Inside/Scroll/Viewport/Content/Page2/StageItemGoToChapter(Clone)/Locked/Lock2Text
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[2]/Back
wait 3
show /Game/Ready/Inside/StageTitle");
            string chapters = Screen(output, Inside + "/SelectChapter/Back/Scroll/Viewport/Content");
            Assert.Contains("Number \"World 1\"\n", chapters);
            Assert.Contains("Title \"The Forest\"\n", chapters);
            Assert.Contains("Number \"World 2\"\n", chapters);
            Assert.Contains("Title \"The Cave\"\n", chapters);
            Assert.Contains("StarCount \"0/8\"", Screen(output, Inside + "/ChapterInfo/StarStatus"));
            Assert.Equal("Dist", Screen(output, Stages + "[1]/Stars/Dist"));
            // After stage 1, stage 2 is open at 0% and stage 3 stays locked.
            Assert.Contains("Dist \"0%\"", Screen(output, Stages + "[2]"));
            Assert.DoesNotContain("Locked", Screen(output, Stages + "[2]"));
            Assert.Equal("Locked", Screen(output, Stages + "[3]/Locked"));
            Assert.Contains("\"X8\"", Screen(output, Inside + "/Scroll/Viewport/Content/Page2/StageItemGoToChapter(Clone)/Locked/Lock2Text"));
            Assert.Contains("[scene] GAME\n", After(output, "click " + Stages + "[2]/Back"));
            Assert.Contains("Stage \"Stage 2\"", Screen(output, "/Game/Ready/Inside/StageTitle"));
            // lastPlayedStage counts from 0, so starting the second stage saves 1.
            Assert.Equal("1", Saved("1.3/Player/Chapter/W1/lastPlayedStage"));
        }

        [Fact]
        public void LockedStagesAndTheStagesOfALockedChapterDoNotStart()
        {
            // Clicks locked stage 3, then switches to World 2 and clicks its first stage.
            string output = Play(FirstRun + "\n" + RunFirstStage + @"
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[3]/Back
wait 3
click /Game/SelectStage/Inside/BackBtn
click /Game/SelectStage/Inside/SelectChapter/Back/Scroll/Viewport/Content/Page1/ChapterItem(Clone)[2]
wait 1
show /Game/SelectStage/Inside/ChapterInfo/ChapterTitle
show /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Locked
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Back
wait 3");
            Assert.Contains("\"World 2\"", Screen(output, Inside + "/ChapterInfo/ChapterTitle"));
            Assert.Equal("Locked", Screen(output, Stages + "[1]/Locked"));
            // No scene loads after clicking a locked stage.
            Assert.DoesNotContain("[scene]", After(output, "click " + Stages + "[3]/Back"));
            // W1 keeps 0 and W2 never gets the key, so neither locked click counts as a play.
            Assert.Equal("0", Saved("1.3/Player/Chapter/W1/lastPlayedStage"));
            Assert.Null(Saved("1.3/Player/Chapter/W2/lastPlayedStage"));
        }

        [Fact]
        public void TheNextChapterUnlocksForItsDiamondsOnYesAndAShortPlayerIsToldToBuyMore()
        {
            Play(FirstRun);
            // All four W1 stages are finished, and S2's grade gives 3 stars. The unlock's 30
            // diamonds exceed the 15 the first run leaves.
            Store(("1.3/Player/Chapter/W1/S1/Dist", 10000), ("1.3/Player/Chapter/W1/S2/Dist", 10000),
                ("1.3/Player/Chapter/W1/S3/Dist", 10000), ("1.3/Player/Chapter/W1/S4/Dist", 10000),
                ("1.3/Player/Chapter/W1/S2/BestGrade", 3));
            // The first unlock tap meets LackOfDiamondsConfirm. Claiming the notice's 30 diamonds
            // makes 45. The next tap is declined with No, and the last is accepted with Yes.
            string output = Play(Launch + @"
show /Game/SelectStage/Inside/ChapterInfo/BuyUnlock
click /Game/SelectStage/Inside/ChapterInfo/BuyUnlock
wait 1
show /Game/LackOfDiamondsConfirm
click /Game/LackOfDiamondsConfirm/Inside/Close
wait 1
click /Game/SelectStage/Inside/ChapterInfo/Notice/Confirms/ConfirmDia
wait 1
click /Game/SelectStage/Inside/ChapterInfo/BuyUnlock
wait 1
show /Game/YesNo/Inside/Desc
click /Game/YesNo/Inside/No
wait 1
show /Game/SelectStage/Inside/Bottom/Currency/Diamond
click /Game/SelectStage/Inside/ChapterInfo/BuyUnlock
wait 1
click /Game/YesNo/Inside/Yes
wait 3
show /Game/SelectStage/Inside/ChapterInfo
click /Game/SelectStage/Inside/BackBtn
click /Game/SelectStage/Inside/SelectChapter/Back/Scroll/Viewport/Content/Page1/ChapterItem(Clone)[2]
wait 1
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[1]/Back
wait 3");
            Assert.Contains("Cnt \"30\"", Screen(output, Inside + "/ChapterInfo/BuyUnlock"));
            Assert.Contains("Shop", Screen(output, "/Game/LackOfDiamondsConfirm"));
            Assert.Contains(Shown(logic.Text.yesnoPopup[7]), Screen(output, "/Game/YesNo/Inside/Desc"));
            // 45 before Yes. The saved 15 afterwards is 45 − 30.
            Assert.Contains("Diamonds \"45\"", Screen(output, Inside + "/Bottom/Currency/Diamond"));
            string info = Screen(output, Inside + "/ChapterInfo");
            Assert.Contains("StarCount \"3/8\"", info);
            Assert.DoesNotContain("BuyUnlock", info);
            Assert.Equal("15", Saved("1.3/Player/Diamonds"));
            Assert.Equal("1", Saved("1.3/Player/Chapter/W2/unlocked"));
            // GAME loads after Yes.
            Assert.Contains("[scene] GAME\n", After(output, "click /Game/YesNo/Inside/Yes"));
        }

        [Fact]
        public void ClearingAChapterWithItsStarsGivesItsRewardOnceAndMovesToTheNextChapter()
        {
            Play(FirstRun);
            // Grade 2 on each of W1's four stages fills its 8 stars and finishes the chapter.
            Store(("1.3/Player/Chapter/W1/S1/Dist", 10000), ("1.3/Player/Chapter/W1/S2/Dist", 10000),
                ("1.3/Player/Chapter/W1/S3/Dist", 10000), ("1.3/Player/Chapter/W1/S4/Dist", 10000),
                ("1.3/Player/Chapter/W1/S1/BestGrade", 2), ("1.3/Player/Chapter/W1/S2/BestGrade", 2),
                ("1.3/Player/Chapter/W1/S3/BestGrade", 2), ("1.3/Player/Chapter/W1/S4/BestGrade", 2));
            string output = Play(Launch + @"
show /Game/Confirm/Inside/Desc
show /Game/SelectStage/Inside/Bottom/Currency/Diamond
click /Game/Confirm/Inside/Ok
wait 1
show /Game/SelectStage/Inside/ChapterInfo/ChapterTitle
click /Game/SelectStage/Inside/BackBtn
click /Game/SelectStage/Inside/SelectChapter/Back/Scroll/Viewport/Content/Page1/ChapterItem(Clone)[1]
wait 1
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[4]/Back
wait 3
click /Game/Ready/Inside/BackBtn
wait 3
show /Game/SelectStage/Inside/ChapterInfo/ChapterTitle
show /Game/Confirm");
            Assert.Contains(Shown(logic.Text.confirmPopup[8]), Screen(output, "/Game/Confirm/Inside/Desc"));
            // 15 + 10 = 25, so the chapter reward is 10 diamonds.
            Assert.Contains("Diamonds \"25\"", Screen(output, Inside + "/Bottom/Currency/Diamond"));
            // After Ok, stage select moves to World 2.
            Assert.Contains("\"World 2\"", Screen(output, Inside + "/ChapterInfo/ChapterTitle", 1));
            Assert.Contains("[scene] SELECTSTAGE\n", After(output, "click /Game/Ready/Inside/BackBtn"));
            // Coming back from W1S4 leaves World 1 selected, with no second Confirm and diamonds
            // still at 25, so the reward is paid once.
            Assert.Contains("\"World 1\"", Screen(output, Inside + "/ChapterInfo/ChapterTitle", 2));
            Assert.Equal("", Screen(output, "/Game/Confirm"));
            Assert.Equal("25", Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void NewFeatureNoticeShowsOncePerLaunchForThreeLaunchesAndGoOpensTheHeroShopOnItsSecondPage()
        {
            // The notice shows on this launch and does not show again on the return from a stage
            // within the same launch.
            string output = Play(FirstRun + "\n" + RunFirstStage + @"
show /Game/NewFeatureNotice
click /Game/NewFeatureNotice/Inside/Close
wait 1
click /Game/SelectStage/Inside/Scroll/Viewport/Content/Page1/StageItem(Clone)[2]/Back
wait 3
click /Game/Ready/Inside/BackBtn
wait 3
show /Game/NewFeatureNotice");
            Assert.Contains("Go", Screen(output, "/Game/NewFeatureNotice", 1));
            Assert.Contains("[scene] SELECTSTAGE\n", After(output, "click /Game/Ready/Inside/BackBtn"));
            Assert.Equal("", Screen(output, "/Game/NewFeatureNotice", 2));

            // On the second launch Go closes the notice and loads HEROSHOP with Prev showing, that
            // is, on a page after the first.
            output = Play(Launch + @"
click /Game/NewFeatureNotice/Inside/Go
show /Game/NewFeatureNotice
wait 2
show /Game/HeroShop/Inside/Prev");
            Assert.Equal("", Screen(output, "/Game/NewFeatureNotice"));
            Assert.Contains("[scene] HEROSHOP\n", After(output, "click /Game/NewFeatureNotice/Inside/Go"));
            Assert.Equal("Prev", Screen(output, "/Game/HeroShop/Inside/Prev"));

            // The third launch still shows it and the fourth does not, and the saved shown count
            // stops at 3.
            output = Play(Launch + "\nshow /Game/NewFeatureNotice");
            Assert.Contains("Go", Screen(output, "/Game/NewFeatureNotice"));
            output = Play(Launch + "\nshow /Game/NewFeatureNotice");
            Assert.Equal("", Screen(output, "/Game/NewFeatureNotice"));
            Assert.Equal("3", Saved("1.3/System/Notice/NFN201705Free/shown"));
        }

        [Fact]
        public void TheLatestNoticeOpensInTheDrawerAndItsRewardIsGrantedOnlyOnceAlsoAfterARestart()
        {
            string output = Play(FirstRun + "\n" + RunFirstStage + @"
show /Game/SelectStage/Inside/ChapterInfo/Notice
show /Game/SelectStage/Inside/ChapterInfo/NoticeBtn
click /Game/SelectStage/Inside/ChapterInfo/Notice/Confirms/ConfirmDia
wait 1
show /Game/ResourceConfirm/Inside/Desc
click /Game/ResourceConfirm/Inside
wait 1
click /Game/SelectStage/Inside/ChapterInfo/Notice/Confirms/ConfirmDia
wait 1
show /Game/SelectStage/Inside/Bottom/Currency/Diamond");
            string notice = Screen(output, Notice);
            Assert.Contains("ConfirmDia", notice);
            // The notice's 30-diamond reward is written with aqua colour markup.
            Assert.Contains("<color=aqua>30</color>", notice);
            Assert.Equal("NoticeBtn\n  Noti", Screen(output, Inside + "/ChapterInfo/NoticeBtn"));
            Assert.Contains(Shown(string.Format(logic.Text.earnResourceDiamond, 30)), Screen(output, "/Game/ResourceConfirm/Inside/Desc"));
            // ConfirmDia is clicked twice, yet 15 + 30 = 45, so the reward is paid once.
            Assert.Contains("Diamonds \"45\"", Screen(output, Inside + "/Bottom/Currency/Diamond"));
            Assert.Equal("45", Saved("1.3/Player/Diamonds"));

            // After a relaunch NoticeBtn has no Noti child. Opening the drawer finds ConfirmDia
            // not interactable, and diamonds stay 45.
            output = Play(Launch + @"
show /Game/SelectStage/Inside/ChapterInfo/NoticeBtn
click /Game/SelectStage/Inside/ChapterInfo/NoticeBtn
wait 1
click /Game/SelectStage/Inside/ChapterInfo/Notice/Confirms/ConfirmDia
wait 1");
            Assert.Equal("NoticeBtn", Screen(output, Inside + "/ChapterInfo/NoticeBtn"));
            Assert.Contains("is not interactable", After(output, "click " + Notice + "/Confirms/ConfirmDia"));
            Assert.Equal("45", Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void AnEventStageNoticeDownloadsItsStageAndConfirmingStartsIt()
        {
            // Points the game this test starts at the event notice server.
            Env["GAME_SERVER"] = _eventServer.Value;
            string output = Play(FirstRun + "\n" + RunFirstStage + @"
show /Game/SelectStage/Inside/ChapterInfo/Notice/Info/EventStage/Limit
click /Game/SelectStage/Inside/ChapterInfo/Notice/Confirms/ConfirmEventStage
wait 3
show /Game/Ready/Inside/StageTitle");
            // The Limit text is eventStageLimit filled with 0 and 100.
            Assert.Contains(Shown(string.Format(logic.Text.eventStageLimit, 0, 100)), Screen(output, Notice + "/Info/EventStage/Limit"));
            Assert.Contains("[scene] GAME\n", After(output, "click " + Notice + "/Confirms/ConfirmEventStage"));
            // The Ready screen titles the stage with an Event element in place of a stage number.
            Assert.Contains("  Event\n    Title \"이벤트 스테이지\"\n", Screen(output, "/Game/Ready/Inside/StageTitle"));
        }

        [Fact]
        public void TheAttendanceRewardIsKeptUntilTheBookIsShownAndPaidOnlyOnceADay()
        {
            Play(FirstRun);
            // The book shows Day1 and Day2 at 1,500 coins, along with the reward confirm. 1,520 −
            // 1,500 = 20 coins were held before the reward.
            string output = Play(Launch + "\n" + RunFirstStage + @"
show /Game/AttendanceBook/Inside/Cycle
show /Game/AttendanceBook/Inside/Days/Day1
show /Game/AttendanceBook/Inside/Days/Day2
show /Game/ResourceConfirm/Inside/Desc
show /Game/SelectStage/Inside/Bottom/Currency/Coin
click /Game/ResourceConfirm/Inside
wait 1
click /Game/AttendanceBook/Inside/Confirm
wait 1");
            Assert.Contains(Shown(string.Format(logic.Text.attendanceBookCycleDesc, 1)), Screen(output, "/Game/AttendanceBook/Inside/Cycle"));
            Assert.Contains("Count \"1,500\"", Screen(output, "/Game/AttendanceBook/Inside/Days/Day1"));
            Assert.Contains("Count \"1,500\"", Screen(output, "/Game/AttendanceBook/Inside/Days/Day2"));
            Assert.Contains(Shown(string.Format(logic.Text.earnResourceCoin, "1,500")), Screen(output, "/Game/ResourceConfirm/Inside/Desc"));
            Assert.Contains("Coins \"1,520\"", Screen(output, Inside + "/Bottom/Currency/Coin"));
            Assert.Equal("1520", Saved("1.3/Player/VillageCoins"));

            // On a relaunch the same day the book is not raised by itself. AttendBtn opens it for
            // viewing, and Confirm pays nothing more, so coins stay at 1,520.
            output = Play(Launch + @"
show /Game/AttendanceBook
click /Game/SelectStage/Inside/ChapterInfo/AttendBtn
wait 3
show /Game/AttendanceBook/Inside/Cycle
click /Game/AttendanceBook/Inside/Confirm
wait 1
show /Game/AttendanceBook");
            Assert.Equal("", Screen(output, "/Game/AttendanceBook", 1));
            Assert.Contains("Cycle", Screen(output, "/Game/AttendanceBook/Inside/Cycle"));
            Assert.Equal("", Screen(output, "/Game/AttendanceBook", 2));
            Assert.Equal("1520", Saved("1.3/Player/VillageCoins"));
        }
    }
}
