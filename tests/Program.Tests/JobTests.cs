using Xunit;

namespace Program.Tests
{
    public class JobTests : PlayTest
    {
        const string FirstRun = @"wait 3
touch 640 360
release
wait 2
click /Game/Intro/Inside/Skip
wait 2
click /Game/HeroShop/Inside/Slots/Slot1
wait 1
click /Game/HeroShop/Inside/Selected/Status/Decide
wait 1
click /Game/BuyHeroConfirm/Inside/Buy/Ok
wait 3";

        [Fact]
        public void FirstRunGoesFromTheOpeningThroughTheIntroAndTheFreeHeroPickToTheFirstStage()
        {
            string output = Play(FirstRun);
            Assert.Contains("[scene] OPENING\n", output);
            Assert.Contains("[scene] INTRO\n", output);
            Assert.Contains("[scene] HEROSHOP\n", output);
            Assert.Contains("[scene] GAME\n", output);
            Assert.Equal("1", Saved("1.3/Player/Hero"));
        }
    }
}
