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

        /// <summary>The server stand-in's clock where the last run left it; its clock may run ahead of this machine's, so tests seed times from it.</summary>
        public DateTime ServerNow => new StandInServer(ServerState).SavedTime;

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
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120_000)) process.Kill();
            return output + errors.Result;
        }

        /// <summary>Makes a signed-in, registered player (EULA accepted) and lets the test shape its server state.</summary>
        public void NewPlayer(Action<PlayerState> edit)
        {
            File.WriteAllText(PlayerPrefs, "{\"EulaAccepted\": 1}");
            Run("wait 2", "quit");
            var server = new StandInServer(ServerState);
            edit(server.Players.Values.Single());
            server.Save();
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
