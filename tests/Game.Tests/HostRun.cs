// Runs the Host program as a player would: a script of commands, its own state files, its own server.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameServer;

namespace Game.Tests
{
    public sealed class HostRun : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        public HostRun()
        {
            Directory.CreateDirectory(Dir);
        }

        public string ServerState => Path.Combine(Dir, "server.json");
        public string PlayFabState => Path.Combine(Dir, "playfab.json");
        public string PlayerPrefs => Path.Combine(Dir, "playerprefs.json");

        /// <summary>
        /// Where the server's clock starts at the next run, once Edit has saved the state: a minute past where the last run left
        /// it, ahead of this machine's clock, so the run starts there however long the program takes to start. Tests seed times from it.
        /// </summary>
        public DateTime ServerNow { get; private set; }

        /// <summary>Runs the commands (one per line) and answers all that the program printed.</summary>
        public string Run(params string[] commands)
        {
            string script = Path.Combine(Dir, "commands.txt");
            File.WriteAllLines(script, commands);
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Dir,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.ArgumentList.Add(script);
            start.Environment.Remove("GAME_SERVER_URL");
            start.Environment["GAME_SERVER_STATE_PATH"] = ServerState;
            start.Environment["PLAYFAB_STATE_PATH"] = PlayFabState;
            start.Environment["PLAYERPREFS_PATH"] = PlayerPrefs;
            start.Environment["TZ"] = "UTC";
            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(120_000))
            {
                process.Kill(true);
                throw new TimeoutException("the program did not end within 120 s:\n" + output.Result + errors.Result);
            }
            return output.Result + errors.Result;
        }

        /// <summary>Makes a signed-in, registered player (EULA accepted) and lets the test shape its server state.</summary>
        public void NewPlayer(Action<PlayerState> edit)
        {
            File.WriteAllText(PlayerPrefs, "{\"EulaAccepted\": 1}");
            Run("wait 2", "quit");
            Edit(server => edit(server.Players.Values.Single()));
        }

        /// <summary>Lets the test shape the server's state before the next run, which starts at ServerNow.</summary>
        public void Edit(Action<StandInServer> edit)
        {
            var server = new StandInServer(ServerState);
            // An edit right after another keeps the time.
            if (server.SavedTime != ServerNow) ServerNow = server.SavedTime.AddMinutes(1);
            server.Clock = () => ServerNow;
            edit(server);
            server.Save();
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
