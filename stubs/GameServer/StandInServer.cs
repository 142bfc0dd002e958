// A plain stand-in of the game's own HTTP server: listens on 127.0.0.1 with HttpListener, keeps the
// players' state in memory and in a JSON file, and answers from that state, the request and GameData.json.
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>Thrown by a handler to answer an error: status and {"message": ...}.</summary>
    public class ServerError : Exception
    {
        public readonly int Status;
        public ServerError(int status, string message) : base(message) { Status = status; }
    }

    /// <summary>What a handler gets: the caller (Player is null only for "POST register"), body and query.</summary>
    /// <summary>Names the route ("METHOD path") a handler of StandInServer answers.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public readonly string Name;
        public RouteAttribute(string name) { Name = name; }
    }

    public class RequestContext
    {
        public PlayerState Player;
        public string PlayerId;
        public string SessionTicket;
        public JToken Body;
        public Dictionary<string, string> Query;
    }

    public partial class StandInServer : IDisposable
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            DateParseHandling = DateParseHandling.DateTime,
        };
        public static readonly JsonSerializer Json = JsonSerializer.Create(JsonSettings);

        /// <summary>Players' state keyed by player (PlayFab) id.</summary>
        public Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();
        /// <summary>The static game data (GameData.json beside the assembly).</summary>
        public JObject Data;
        /// <summary>Every access to the state is under this lock.</summary>
        public readonly object Lock = new object();
        /// <summary>Routes keyed by "METHOD path" (path without leading slash).</summary>
        public readonly Dictionary<string, Func<RequestContext, object>> Routes;
        /// <summary>Routes that need no known player.</summary>
        public readonly HashSet<string> OpenRoutes = new HashSet<string> { "POST register", "GET game-data" };

        public string Url { get; private set; }

        /// <summary>The server's clock (UTC); the Host program sets it to follow the game's time.</summary>
        public Func<DateTime> Clock = () => DateTime.UtcNow;
        /// <summary>The clock's time when the state was last saved, so a later start can go on from it.</summary>
        public readonly DateTime SavedTime;

        class SavedState
        {
            public DateTime Time;
            public Dictionary<string, PlayerState> Players;
        }
        DateTime Now => Clock();

        readonly string statePath;
        HttpListener listener;

        public StandInServer(string statePath)
        {
            this.statePath = statePath;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "GameData.json");
            Data = JObject.Parse(File.ReadAllText(dataPath));
            if (statePath != null && File.Exists(statePath))
            {
                var saved = JsonConvert.DeserializeObject<SavedState>(File.ReadAllText(statePath), JsonSettings);
                Players = saved.Players ?? new Dictionary<string, PlayerState>();
                SavedTime = saved.Time;
            }
            Routes = new Dictionary<string, Func<RequestContext, object>>
            {
                ["POST register"] = Register,
                ["GET game-data"] = GameData,
                ["GET possessions"] = Possessions,
                ["GET buildings"] = c => new { buildings = c.Player.Buildings, constructionSites = c.Player.ConstructionSites },
                ["POST buildings/build"] = Build,
                ["POST buildings/rush-build"] = RushBuild,
                ["POST buildings/cancel-build"] = CancelBuild,
                ["POST buildings/upgrade"] = Upgrade,
                ["POST buildings/rush-upgrade"] = RushUpgrade,
                ["POST buildings/cancel-upgrade"] = CancelUpgrade,
                ["POST buildings/upgrade-seen"] = UpgradeSeen,
            };
            // Handlers in the other files of this class name their route with [Route("METHOD path")].
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (RouteAttribute route in method.GetCustomAttributes(typeof(RouteAttribute), false))
                    Routes[route.Name] = (Func<RequestContext, object>)method.CreateDelegate(typeof(Func<RequestContext, object>), this);
        }

        public string Start()
        {
            if (listener != null) return Url;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
            return Url;
        }

        /// <summary>Writes the players' state to the state file (if it changed since last written).</summary>
        public void Save()
        {
            lock (Lock)
            {
                if (statePath == null) return;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath)));
                File.WriteAllText(statePath, JsonConvert.SerializeObject(new SavedState { Time = Now, Players = Players }, Formatting.Indented, JsonSettings));
            }
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
        }

        async Task Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext http)
        {
            int status = 200;
            object answer;
            try
            {
                answer = Handle(http.Request);
            }
            catch (ServerError e) { status = e.Status; answer = new { message = e.Message }; }
            catch (JsonException e) { status = 400; answer = new { message = "bad JSON: " + e.Message }; }
            catch (Exception e) { status = 500; answer = new { message = e.ToString() }; }

            try
            {
                string text = JsonConvert.SerializeObject(answer ?? new JObject(), JsonSettings);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                http.Response.StatusCode = status;
                http.Response.ContentType = "application/json; charset=utf-8";
                http.Response.ContentLength64 = bytes.Length;
                http.Response.OutputStream.Write(bytes, 0, bytes.Length);
                http.Response.Close();
            }
            catch (Exception) { /* client went away */ }
        }

        object Handle(HttpListenerRequest request)
        {
            string route = request.HttpMethod.ToUpperInvariant() + " " + request.Url.AbsolutePath.Trim('/');
            if (!Routes.TryGetValue(route, out var handler))
                throw new ServerError(404, "no such endpoint: " + route);

            var c = new RequestContext
            {
                PlayerId = request.Headers["X-Player-ID"],
                SessionTicket = request.Headers["X-Session-Ticket"],
                Query = new Dictionary<string, string>(),
            };
            foreach (string key in request.QueryString.AllKeys)
                if (key != null) c.Query[key] = request.QueryString[key];

            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                body = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(body)) c.Body = new JObject();
            else
                using (var jr = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                    c.Body = JToken.ReadFrom(jr);

            lock (Lock)
            {
                if (string.IsNullOrEmpty(c.PlayerId))
                    throw new ServerError(401, "missing X-Player-ID");
                Players.TryGetValue(c.PlayerId, out c.Player);
                if (c.Player == null && !OpenRoutes.Contains(route))
                    throw new ServerError(401, "unknown player " + c.PlayerId);
                c.Player?.Settle(Now);
                object answer = handler(c);
                // Serialize inside the lock so the answer is a snapshot of the state.
                JToken token = answer == null ? null : JToken.FromObject(answer, Json);
                Save();
                return token;
            }
        }

        /// <summary>Reads a body (or part of one) as T, with the server's date handling.</summary>
        public static T Read<T>(JToken token) => token == null ? default : token.ToObject<T>(Json);

        // ---- endpoints ----

        object Register(RequestContext c)
        {
            var state = new PlayerState();
            if (Data["NewPlayer"] is JObject start)
                using (var r = start.CreateReader()) Json.Populate(r, state);
            state.Registered = Now;
            Players[c.PlayerId] = state;
            c.Player = state;
            return state;
        }

        /// <summary>The static data the game loads at the start: title data, buildings, car models and lootbox types.</summary>
        object GameData(RequestContext c) => new JObject
        {
            ["TitleData"] = Data["TitleData"],
            ["Buildings"] = Data["Buildings"],
            ["Models"] = Data["Models"],
            ["LootboxTypes"] = Data["LootboxTypes"],
        };

        /// <summary>The player's whole state, and the server's clock.</summary>
        object Possessions(RequestContext c)
        {
            var possessions = JObject.FromObject(c.Player, Json);
            possessions["serverTime"] = Now;
            return possessions;
        }

        // ---- buildings ----

        /// <summary>The game data of the building type with this id (its ID field).</summary>
        JObject BuildingType(string typeId)
        {
            foreach (var type in ((JObject)Data["Buildings"]).Properties())
                if ((string)type.Value["ID"] == typeId) return (JObject)type.Value;
            throw new ServerError(400, "no building type " + typeId);
        }

        /// <summary>The player's building of this type, or null.</summary>
        static Building BuildingOf(PlayerState player, JObject type) =>
            player.Buildings.Find(b => b.TypeId == (string)type["ID"]);

        /// <summary>The player's building with this id.</summary>
        static Building OwnBuilding(PlayerState player, JToken id) =>
            player.Buildings.Find(b => b.Id == (string)id) ?? throw new ServerError(400, "no building " + id);

        static void Charge(PlayerState player, int coins, int metal, int diamonds)
        {
            if (player.Coins < coins) throw new ServerError(400, "not enough coins");
            if (player.Metal < metal) throw new ServerError(400, "not enough metal");
            if (player.Diamonds < diamonds) throw new ServerError(400, "not enough diamonds");
            player.Coins -= coins;
            player.Metal -= metal;
            player.Diamonds -= diamonds;
        }

        /// <summary>Only one construction or upgrade runs at a time.</summary>
        static void CheckNothingUnderWay(PlayerState player)
        {
            if (player.ConstructionSites.Count > 0 || player.Buildings.Exists(b => b.UpgradeFinishTime != null))
                throw new ServerError(400, "another construction or upgrade is under way");
        }

        /// <summary>
        /// The coins and metal of upgrading a building from its level: both grow by CostMultiplier per level, metal only
        /// from MetalStartLevel. In float and rounded half away from zero, as the game computes them (Building.UpgradeCoinCost).
        /// </summary>
        static (int coins, int metal) UpgradeCost(JObject type, int level)
        {
            float multiplier = (float)Math.Pow((float)type["CostMultiplier"], level);
            int coins = (int)Math.Round((int)type["BaseCoinCost"] * multiplier, MidpointRounding.AwayFromZero);
            int metal = level + 1 < (int)type["MetalStartLevel"] ? 0 : (int)Math.Round((int)type["BaseMetalCost"] * multiplier, MidpointRounding.AwayFromZero);
            return (coins, metal);
        }

        /// <summary>Seconds an upgrade takes: its cost over "Time divisor", shortened by the construction yard.</summary>
        int UpgradeTime(PlayerState player, int cost)
        {
            double time = cost / (double)Data["TitleData"]["Buildings"]["Time divisor"];
            var yard = BuildingOf(player, (JObject)Data["Buildings"]["ConstructionYard"]);
            if (yard != null)
                time *= Math.Pow((double)Data["Buildings"]["ConstructionYard"]["BuildTimeMultiplier"], yard.Level);
            return (int)Math.Round(time);
        }

        /// <summary>Body {position:{x,y,z}, type}: charges the build cost and places a site that finishes after BuildTime.</summary>
        object Build(RequestContext c)
        {
            var type = BuildingType((string)c.Body["type"]);
            if (BuildingOf(c.Player, type) != null) throw new ServerError(400, "already built: " + type["ID"]);
            CheckNothingUnderWay(c.Player);
            var headquarters = BuildingOf(c.Player, (JObject)Data["Buildings"]["Headquarters"]);
            if ((headquarters?.Level ?? 0) < (int)type["RequiredHQLevel"])
                throw new ServerError(400, "headquarters level too low for " + type["ID"]);

            int coins = (int?)type["BuildCost"] ?? (int)type["BaseCoinCost"];
            int metal = (int)type["MetalStartLevel"] > 1 ? 0 : (int)type["BaseMetalCost"];
            Charge(c.Player, coins, metal, 0);

            var site = new ConstructionSite
            {
                Id = PlayerState.NewId(),
                TypeId = (string)type["ID"],
                Position = Read<Position>(c.Body["position"]) ?? new Position(),
                FinishTime = Now.AddSeconds((int)type["BuildTime"]),
            };
            c.Player.ConstructionSites.Add(site);
            return site;
        }

        /// <summary>Body {diamonds}: finishes the player's construction site now.</summary>
        object RushBuild(RequestContext c)
        {
            if (c.Player.ConstructionSites.Count == 0) throw new ServerError(400, "no construction site");
            Charge(c.Player, 0, 0, (int)c.Body["diamonds"]);
            var site = c.Player.ConstructionSites[0];
            c.Player.ConstructionSites.Remove(site);
            var building = site.ToBuilding();
            c.Player.Buildings.Add(building);
            return building;
        }

        /// <summary>Gives up the player's construction site, without a refund.</summary>
        object CancelBuild(RequestContext c)
        {
            if (c.Player.ConstructionSites.Count == 0) throw new ServerError(400, "no construction site");
            c.Player.ConstructionSites.Clear();
            return new JObject();
        }

        /// <summary>Body {id}: charges the upgrade cost at the building's level and sets its finish time.</summary>
        object Upgrade(RequestContext c)
        {
            var building = OwnBuilding(c.Player, c.Body["id"]);
            CheckNothingUnderWay(c.Player);
            var (coins, metal) = UpgradeCost(BuildingType(building.TypeId), building.Level);
            Charge(c.Player, coins, metal, 0);
            building.UpgradeFinishTime = Now.AddSeconds(UpgradeTime(c.Player, coins + metal));
            return building;
        }

        /// <summary>Body {id, diamonds}: finishes the building's upgrade now.</summary>
        object RushUpgrade(RequestContext c)
        {
            var building = OwnBuilding(c.Player, c.Body["id"]);
            if (building.UpgradeFinishTime == null) throw new ServerError(400, "not upgrading: " + building.Id);
            Charge(c.Player, 0, 0, (int)c.Body["diamonds"]);
            building.Level++;
            building.UpgradeFinishTime = null;
            return building;
        }

        /// <summary>Body {id}: stops the building's upgrade, without a refund.</summary>
        object CancelUpgrade(RequestContext c)
        {
            var building = OwnBuilding(c.Player, c.Body["id"]);
            if (building.UpgradeFinishTime == null) throw new ServerError(400, "not upgrading: " + building.Id);
            building.UpgradeFinishTime = null;
            return building;
        }

        /// <summary>Body {id}: the player has seen the popup of the building's current level.</summary>
        object UpgradeSeen(RequestContext c)
        {
            var building = OwnBuilding(c.Player, c.Body["id"]);
            building.SeenLevel = building.Level;
            return building;
        }
    }
}
