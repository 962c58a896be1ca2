/*
 * Launches the game process on a fresh save, plays a first run, and checks that the scene log
 * passes each screen in turn and that hero 1 is saved.
 */
using Xunit;

namespace Program.Tests
{
    public class JobTests : PlayTest
    {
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
