// Stand-in support for the PlayFab and Facebook stand-ins (stubs/PlayFab, stubs/Facebook): the switch that makes
// PlayFab unreachable for tests, the accounts file they share, and the reader of the static game data file.
// Not a PlayFab API.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class PlayFabService
    {
        /// <summary>While true, every PlayFab call answers its error callback with ServiceUnavailable. Only tests set it.</summary>
        public static bool Unreachable;

        /// <summary>The accounts file: PLAYFAB_STATE_PATH, or LocalApplicationData/game-standin/playfab.json.</summary>
        public static string StatePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYFAB_STATE_PATH");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-standin", "playfab.json")
                    : path;
            }
        }

        internal class State
        {
            public List<Account> Accounts = new List<Account>();
            public string FacebookUserId;      // the device's Facebook user, made at its first Facebook login
            public bool FacebookLoggedIn;      // the Facebook SDK keeps its login between starts
        }

        internal class Account
        {
            public string PlayFabId;
            public string CustomId;
            public string FacebookUserId;
            public string DisplayName;
            public string SessionTicket;
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public List<Purchase> Purchases = new List<Purchase>();
        }

        internal class Purchase
        {
            public string ItemId;
            public string TransactionID;
        }

        private static readonly object s_lock = new object();

        /// <summary>Reads the file fresh, runs the change, and writes the file back when asked.</summary>
        internal static T Use<T>(Func<State, T> work, bool write)
        {
            lock (s_lock)
            {
                string path = StatePath;
                State state = File.Exists(path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(path)) ?? new State() : new State();
                T result = work(state);
                if (write)
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllText(path, JsonConvert.SerializeObject(state, Formatting.Indented));
                }
                return result;
            }
        }

        /// <summary>A top-level section of GameData.json (copied beside the assembly), or an empty array.</summary>
        internal static JArray GameData(string section)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "GameData.json");
            if (!File.Exists(path)) return new JArray();
            return JObject.Parse(File.ReadAllText(path))[section] as JArray ?? new JArray();
        }
    }
}
