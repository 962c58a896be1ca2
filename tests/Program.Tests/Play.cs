using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Plays the game as a player runs it: the start (Example.dll) in its own process, fed typed
    /// commands, against the server stand-in running in this process. Each test has its own save
    /// folder, so its player is new to the server.
    /// </summary>
    public abstract class PlayTest : EngineTest
    {
        static readonly Lazy<string> _server = new Lazy<string>(() => StartServer(null, "notice.json"));

        /// <summary>
        /// Starts a server stand-in in this process on a free port, on a data folder (default the
        /// server's own) and notice file, and gives its address.
        /// </summary>
        protected static string StartServer(string dataPath, string noticeFile)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Program.serve(port, "YOUR_API_KEY", dataPath ?? Path.Combine(AppContext.BaseDirectory, "data"), noticeFile);
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// A first launch up to the hero shop's first pick: the opening tapped, the intro skipped.
        /// </summary>
        protected const string ToFirstPick = "wait 3\ntouch 640 360\nrelease\nwait 2\nclick /Game/Intro/Inside/Skip\nwait 2\n";

        /// <summary>
        /// A first run: the opening, the intro skipped, the first hero picked; stage select then
        /// starts the first stage, whose Ready screen is up.
        /// </summary>
        protected const string FirstRun = ToFirstPick + "click /Game/HeroShop/Inside/Slots/Slot1\nwait 1\nclick /Game/HeroShop/Inside/Selected/Status/Decide\nwait 1\n"
            + "click /Game/BuyHeroConfirm/Inside/Buy/Ok\nwait 3\n";

        /// <summary>
        /// A later launch: the opening and the intro again, then stage select (or the first
        /// stage's Ready screen while that stage is not cleared).
        /// </summary>
        protected const string Launch = "wait 3\ntouch 640 360\nrelease\nwait 2\nclick /Game/Intro/Inside/Skip\nwait 3\n";

        /// <summary>
        /// In a run, three jumps up (the right half of the screen is the up button).
        /// </summary>
        protected const string ThreeJumps = "touch 960 280\nwait 0.3\nrelease\nwait 0.5\ntouch 960 280\nwait 0.3\nrelease\nwait 0.5\n"
            + "touch 960 280\nwait 0.3\nrelease\n";

        /// <summary>
        /// From a stage's complete screen (its daily rank over it) back to stage select.
        /// </summary>
        protected const string CompleteToStageSelect = "click /Game/DailyStageRank/Inside/Close\nwait 1\nclick /Game/Complete/Back\nwait 3\n";

        /// <summary>
        /// At stage select, closes the popups of the day's first visit.
        /// </summary>
        protected const string CloseDayPopups = "click /Game/ResourceConfirm/Inside\nwait 1\n"
            + "click /Game/AttendanceBook/Inside/Confirm\nwait 1\nclick /Game/NewFeatureNotice/Inside/Close\nwait 1\n";

        /// <summary>
        /// From the first stage's Ready screen: run it to the end, then back to stage select.
        /// </summary>
        protected const string RunFirstStage = "click /Game/Ready/Inside/Start/Go\nwait 1\n" + ThreeJumps + "wait 20\n" + CompleteToStageSelect;

        /// <summary>
        /// From a Ready screen back to stage select, closing the popups of the day's first visit.
        /// </summary>
        protected const string BackToStageSelect = "click /Game/Ready/Inside/BackBtn\nwait 3\n" + CloseDayPopups;

        protected readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        /// <summary>
        /// Runs the game on this test's save folder through the commands (one per line; quit is
        /// added) and gives what it printed. A button handler that throws fails the play unless
        /// the test expects it.
        /// </summary>
        protected string Play(string commands, bool handlerMayThrow = false)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            info.ArgumentList.Add(SaveDir);
            info.Environment["GAME_SERVER"] = _server.Value;
            foreach (KeyValuePair<string, string> e in Env) info.Environment[e.Key] = e.Value;
            using (Process game = Process.Start(info))
            {
                game.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
                game.StandardInput.Close();
                var error = game.StandardError.ReadToEndAsync();
                string output = game.StandardOutput.ReadToEnd();
                Assert.True(game.WaitForExit(120000), "the game did not quit");
                Assert.DoesNotContain("Exception:", output);
                if (!handlerMayThrow) Assert.DoesNotContain("its handler threw", output);
                Assert.Equal("", error.Result);
                return output;
            }
        }

        /// <summary>
        /// What the game saved (PlayerPrefs) under this key, or null.
        /// </summary>
        protected string Saved(string key)
        {
            string file = Path.Combine(SaveDir, "PlayerPrefs.json");
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                JsonElement value;
                if (doc.RootElement.GetProperty("ints").TryGetProperty(key, out value)) return value.GetInt32().ToString();
                if (doc.RootElement.GetProperty("strings").TryGetProperty(key, out value)) return value.GetString();
                return null;
            }
        }

        /// <summary>
        /// Puts values in the save between two plays (ints, or strings), as if the player had got
        /// that far.
        /// </summary>
        protected void Store(params (string key, object value)[] values)
        {
            string file = Path.Combine(SaveDir, "PlayerPrefs.json");
            JsonNode save = JsonNode.Parse(File.ReadAllText(file));
            foreach (var (key, value) in values)
            {
                if (value is string text) save["strings"][key] = text;
                else save["ints"][key] = (int)value;
            }
            File.WriteAllText(file, save.ToJsonString());
        }

        /// <summary>
        /// The part of the output after the last echo of this command.
        /// </summary>
        protected static string After(string output, string command)
        {
            int at = output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(at >= 0, "no command " + command);
            return output.Substring(at + command.Length + 3);
        }

        /// <summary>
        /// What a show command printed, up to the next command: of the last one given, or of
        /// the n-th (from 1).
        /// </summary>
        protected static string Shown(string output, string command, int n = 0)
        {
            string[] runs = output.Split("\n> " + command + "\n");
            Assert.True(runs.Length > Math.Max(n, 1), "no command " + command);
            string after = "\n" + runs[n > 0 ? n : runs.Length - 1];
            int next = after.IndexOf("\n> ", StringComparison.Ordinal);
            return (next < 0 ? after : after.Substring(0, next + 1)).Substring(1);
        }

        /// <summary>
        /// What "show PATH" printed (as Shown), without its last line break.
        /// </summary>
        protected static string Screen(string output, string path, int n = 0)
        {
            return Shown(output, "show " + path, n).TrimEnd('\n');
        }

        /// <summary>
        /// A text as show prints it: quoted, line breaks as \n.
        /// </summary>
        protected static string Shown(string text)
        {
            return "\"" + text.Replace("\n", "\\n") + "\"";
        }
    }
}
