/*
 * Steps HeroBehaviour's blink frame by frame and checks its red tint, its alpha steps, its plain
 * white end, its refusal of a second blink and StopBlink.
 */
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ScriptTests : EngineTest
    {
        [Fact]
        public void HeroBlinksTintedForItsTimesThenTurnsPlainAndOnlyOneBlinkRuns()
        {
            GameObject hero = new GameObject("HeroEntity");
            HeroBehaviour blink = hero.AddComponent<HeroBehaviour>();
            SpriteRenderer sprite = hero.GetComponent<SpriteRenderer>();

            // Blink returns true when it starts and false while one is already running. The sprite
            // is tinted red 0.75 from the start.
            Assert.True(blink.Blink(2, 0.1f, 0.1f));
            Assert.False(blink.Blink(1, 0.1f, 0.1f));
            Assert.Equal(1f, sprite.color.a);
            Assert.Equal(0.75f, sprite.color.r);
            Frames(7);
            Assert.Equal(0.6f, sprite.color.a);
            Frames(6);
            Assert.Equal(1f, sprite.color.a);
            Assert.Equal(0.75f, sprite.color.r);
            Frames(20);
            Assert.Equal(Color.white, sprite.color);
            Assert.True(blink.Blink(5, 0.1f, 0.1f));
            // StopBlink ends a running blink at once and leaves the colour plain white.
            blink.StopBlink();
            Frames(7);
            Assert.Equal(Color.white, sprite.color);
        }
    }
}
