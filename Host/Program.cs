// The program: plays Unity's part. It starts the game server stand-in, builds each scene when the game
// loads it, runs frames, and reads typed commands (see README.md).
using System;
using System.IO;
using GameServer;
using StandIn;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            StandInServer server = null;
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
            {
                server = new StandInServer(Environment.GetEnvironmentVariable("GAME_SERVER_STATE_PATH")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-standin", "server.json"));
                // The server's clock runs with the game's time, going on from where the last start left it, so what
                // a `wait` finishes is finished on the server too.
                var started = server.SavedTime > DateTime.UtcNow ? server.SavedTime : DateTime.UtcNow;
                server.Clock = () => started.AddSeconds(Time.unscaledTime);
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Start());
            }
            try
            {
                Debug.Logged += (type, text) => Console.WriteLine((type == LogType.Log ? "log: " : type.ToString().ToLower() + ": ") + text);
                Scenes.Register();
                Runtime.LoadSceneNow("LoadingScreen");
                Runtime.Step(Commands.Frame);
                var commands = new Commands(Console.Out);
                TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
                string line;
                while (!Runtime.QuitRequested && (line = input.ReadLine()) != null)
                {
                    if (!commands.Run(line)) break;
                }
                return 0;
            }
            finally
            {
                server?.Save();
                server?.Dispose();
            }
        }
    }
}
