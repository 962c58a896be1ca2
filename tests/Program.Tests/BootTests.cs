using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class BootTests : PlayTest
    {
        /// <summary>
        /// Plays as Play does, and gives the requests that the server stand-in (in this process;
        /// the tests run one at a time) logged meanwhile.
        /// </summary>
        string Play(string commands, out string serverLog)
        {
            // Console.Out is replaced for the whole inner Play, so every console line written in
            // the process during it ends up in serverLog, not only the server's lines. Restoring
            // it in finally keeps later output visible even when Play throws.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                return Play(commands);
            }
            finally
            {
                Console.SetOut(console);
                serverLog = log.ToString();
            }
        }

        [Fact]
        public void BootShowsTheLogoThenTheOpeningAndAsksBothServersForLoginUserInfoVersionSettingsAndAttendance()
        {
            string server;
            string output = Play("wait 3\nshow /Game", out server);
            // Every request body must carry the SRID that the game saved.
            string srid = Saved("1.3/Player/SRID");

            // LOGO must be logged before the echoed wait, and OPENING must come right after it.
            Assert.Matches("\\[scene\\] LOGO\n> wait 3\n\\[scene\\] OPENING\n", output);
            // The next prompt follows TouchArea at once, so Game has no child listed after
            // Opening.
            Assert.StartsWith("Game\n  Opening\n    TouchArea\n> ", After(output, "show /Game"));
            Assert.Contains("POST /prod/login { \"Item\": {\"srid\": \"" + srid + "\"", server);
            Assert.Contains("POST /prod/getuserinfo {\"srid\": \"" + srid + "\" } -> 200", server);
            // A GET logs its empty body as two spaces before "->".
            Assert.Contains("GET /ver  -> 200", server);
            Assert.Contains("GET /settings.json  -> 200", server);
            Assert.Contains("POST /prod/attend {\"srid\": \"" + srid + "\" } -> 200", server);
            Assert.Equal("100", Saved("1.3/System/Settings/ADCminCoins"));
        }

        [Fact]
        public void ANewerVersionOnTheServerRaisesTheVersionUpPopupOverTheOpeningAndOkClosesIt()
        {
            string data = Path.Combine(SaveDir, "server");
            Directory.CreateDirectory(data);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
            {
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            }
            // The server now reports a version that the test treats as newer, which is what raises
            // the popup.
            File.WriteAllText(Path.Combine(data, "ver.txt"), "1.4.0\n");
            Env["GAME_SERVER"] = StartServer(data, "notice.json");

            string output = Play("wait 3\nshow /Game\nclick /Game/VersionUpConfirm/Inside/Ok\nwait 1\nshow /Game");

            // The transcript writes line breaks inside quoted text as \n, so the expected
            // description is escaped the same way.
            Assert.Contains("  VersionUpConfirm\n    Inside\n      Ok\n      Desc \"" + logic.Text.versionUpJustNeeded.Replace("\n", "\\n") + "\"\n> click", output);
            // The first listing has VersionUpConfirm after TouchArea, so only the listing after Ok
            // can start this way.
            Assert.StartsWith("Game\n  Opening\n    TouchArea\n> ", After(output, "show /Game"));
        }

        [Fact]
        public void AfterALaunchStageSelectShowsTheProgressAndWalletItShowedBeforeQuitting()
        {
            const string screen = "show /Game/SelectStage/Inside/Scroll\nshow /Game/SelectStage/Inside/Bottom/Currency";
            // The function keeps everything from the Scroll listing up to the echoed quit, so the
            // scroll list and the wallet are compared together.
            Func<string, string> shown = output => After(output, "show /Game/SelectStage/Inside/Scroll").Split("> quit\n")[0];
            string before = shown(Play(FirstRun + RunFirstStage + screen));
            string restarted = Play(Launch + screen);
            string after = shown(restarted);

            Assert.DoesNotContain("[scene] HEROSHOP", restarted);
            Assert.DoesNotContain("[scene] GAME", restarted);
            // Like-named children are listed as name[n], so the text between the second and the
            // third StageItem clone covers only the second stage.
            string secondStage = after.Substring(after.IndexOf("StageItem(Clone)[2]"));
            Assert.DoesNotContain("Locked", secondStage.Substring(0, secondStage.IndexOf("StageItem(Clone)[3]")));
            Assert.Contains("Coins \"1,520\"", after);
            Assert.Equal(before, after);
        }

        [Fact]
        public void AnalyticsEventsReachTheAnalyticsStandInsAndFocusTimeReachesTheBackend()
        {
            string server;
            string output = Play(FirstRun + "click /Game/Ready/Inside/Start/Go\nwait 1", out server);
            string srid = Saved("1.3/Player/SRID");

            Assert.Contains("[GameAnalytics stand-in] SetCustomId " + srid + "\n", output);
            Assert.Contains("[GameAnalytics stand-in] Progression Start W1:S1\n", output);
            // Starting W1S1 spends a heart, and that is logged only after Go is clicked.
            Assert.Contains("[GameAnalytics stand-in] Resource Sink currency=heart amount=1 itemType=useheart itemId=stage.W1S1\n", After(output, "click /Game/Ready/Inside/Start/Go"));
            Assert.Contains("[Analytics stand-in] CustomEvent focusData time=", After(output, "quit"));
            // ft must be a positive whole number with no leading zero.
            Assert.Matches("POST /prod/addfocustime \\{\"srid\": \"" + srid + "\", \"hero\": 1, \"ft\": [1-9][0-9]* \\} -> 200 \"ok\"", server);
            Assert.Equal("1", Saved("AK_1.0/AppItself/TotalFocusCount"));
        }

        [Fact]
        public void FocusTimeTheBackendDidNotTakeIsKeptAndSentWithTheNextVisitToStageSelect()
        {
            // Nothing is expected to answer on port 1 of the loopback address, so the first run's
            // focus time cannot be delivered.
            Env["GAME_SERVER"] = "http://127.0.0.1:1";
            Play(FirstRun);
            // A missing key parses as 0, which then fails the kept > 0 check.
            int kept = int.Parse(Saved("AK_1.0/AppItself/FocusTimeRemained") ?? "0");
            Env.Remove("GAME_SERVER");
            string server;
            Play(Launch, out server);

            Assert.True(kept > 0);
            int sent = int.Parse(Regex.Match(server, "POST /prod/addfocustime .*\"ft\": ([0-9]+) \\} -> 200").Groups[1].Value);
            // The check is >= because the second run may add its own focus time to what was kept.
            Assert.True(sent >= kept, sent + " sent, " + kept + " kept");
        }

        [Fact]
        public void TheLogoStaysUncoveredThenMusicFadesInAtTheOpeningAndTheSoundAndMusicOptionsMuteFromTheNextStart()
        {
            // Clicking both On buttons mutes sound and music; the checks below show that the
            // setting is saved for the next start.
            Play(FirstRun + @"click /Game/Ready/Inside/BackBtn
wait 3
click /Game/SelectStage/Inside/ChapterInfo/OptionBtn
wait 1
click /Game/Option/Inside/Sound/On
click /Game/Option/Inside/Music/On");

            // The next start, in this process, so that its speakers can be looked at.
            Example.Program.start(SaveDir, "http://127.0.0.1:1", null);
            try
            {
                AudioSource music = GameObject.Find("/BGM").GetComponent<AudioSource>();
                Example.Program.run("wait 1.2");
                Assert.True(GameObject.Find("Scenes/Cover").GetComponent<Animator>().GetBool("FadeOut"));
                Example.Program.run("wait 1.5");
                // At 2.7 seconds the music is playing, muted, and still fading in, so its volume
                // lies between 0.2 and 0.8; one second later it is at full volume.
                Assert.Equal("AnotherTerrestrial", music.clip.name);
                Assert.True(music.isPlaying && music.mute);
                Assert.InRange(music.volume, 0.2f, 0.8f);
                Example.Program.run("wait 1");
                Assert.Equal(1f, music.volume);
                // Effects are muted too, because a click played now gets a muted source.
                Assert.True(SoundManager.Instance().play(SoundManager.Instance().soundClick).mute);
                Assert.Empty(EngineHost.Exceptions);
            }
            finally
            {
                // Every test in the process shares SoundManager.Instance, so mute is lifted even
                // when an assertion fails.
                SoundManager.Instance().setMute(false);
            }
        }

        [Fact]
        public void MusicFadesOutAtItsSpeedThenPausesDucksForASoftMomentAndComesBackFadingIn()
        {
            GameObject obj = new GameObject("BGM");
            AudioSource music = obj.AddComponent<AudioSource>();
            BGMScript bgm = obj.AddComponent<BGMScript>();
            // One frame runs first so that the new behaviours start before initialize is called.
            EngineHost.RunFrame();
            bgm.initialize(null, "Song", true);
            bgm.on();
            // The fade-in rises by about 1 per second, so 1.1 seconds is enough to reach 1.
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(1f, music.volume);

            // setSoft dips the volume to 0.6 within half a second, and it returns to 1 over the
            // next 1.5 seconds.
            bgm.setSoft();
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(0.6f, music.volume);
            EngineHost.RunSeconds(1.5f);
            Assert.Equal(1f, music.volume);

            // off(2) fades at 2 per second: 1 - 2 × 0.25 = 0.5 after a quarter second, while the
            // music still plays. The volume reaches 0 at 0.5 seconds, so 0.3 seconds more leaves
            // it silent and not playing.
            bgm.off(2f);
            EngineHost.RunSeconds(0.25f);
            Assert.Equal(0.5f, music.volume, 1);
            Assert.True(music.isPlaying);
            EngineHost.RunSeconds(0.3f);
            Assert.Equal(0f, music.volume);
            Assert.False(music.isPlaying);

            // The music fades up again from 0 and gives 0.5 after half a second.
            bgm.on();
            EngineHost.RunSeconds(0.5f);
            Assert.True(music.isPlaying);
            Assert.Equal(0.5f, music.volume, 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EachEffectPlaysOnAPooledSourceThatMuteReachesWhilePlayingAndThatIsReusedWhenDone()
        {
            SoundManager sounds = SoundManager.Instance();
            // Mute is cleared first because the SoundManager instance outlives each test.
            sounds.setMute(false);
            SoundManager.SoundType jump = new SoundManager.SoundType();
            jump.set(AudioClips.get("Jump1_short"), 0.3f);

            AudioSource first = sounds.play(jump);
            AudioSource overlapping = sounds.play(jump);
            Assert.NotSame(first, overlapping);
            Assert.Equal("Jump1_short", first.clip.name);
            Assert.Equal(0.3f, first.volume);
            Assert.False(first.mute);
            // A SoundType with nothing set gives no source.
            Assert.Null(sounds.play(new SoundManager.SoundType()));

            // Mute reaches sources that are already playing at the next update.
            sounds.setMute(true);
            sounds.update();
            Assert.True(first.mute && overlapping.mute);

            // The test expects both plays to be done after one frame, so the next play reuses one
            // of their sources and clears its mute.
            EngineHost.RunFrame();
            sounds.update();
            sounds.setMute(false);
            AudioSource again = sounds.play(jump);
            Assert.True(again == first || again == overlapping);
            Assert.False(again.mute);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
