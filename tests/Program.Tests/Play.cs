using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Plays the game as a player runs it: the start (Example.dll) in its own process, fed typed
    /// commands, against the server stand-in running in this process. Each test has its own save
    /// folder, so its player is new to the server.
    /// </summary>
    public abstract class PlayTest : IDisposable
    {
        static readonly Lazy<string> _server = new Lazy<string>(() =>
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Program.serve(port, "YOUR_API_KEY", Path.Combine(AppContext.BaseDirectory, "data"), "notice.json");
            return "http://127.0.0.1:" + port;
        });

        protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "program-play-" + Guid.NewGuid().ToString("N"));
        protected readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        /// <summary>
        /// Runs the game on this test's save folder through the commands (one per line; quit is
        /// added) and gives what it printed.
        /// </summary>
        protected string Play(string commands)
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
        /// The part of the output after the last echo of this command.
        /// </summary>
        protected static string After(string output, string command)
        {
            int at = output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(at >= 0, "no command " + command);
            return output.Substring(at + command.Length + 3);
        }

        public void Dispose()
        {
            if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
        }
    }
}
