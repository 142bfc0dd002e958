// A plain stand-in of the game's own HTTP server: listens on 127.0.0.1 with HttpListener, keeps the
// players' state in memory and in a JSON file, and answers from that state, the request and GameData.json.
using System;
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
        public readonly HashSet<string> OpenRoutes = new HashSet<string> { "POST register" };

        public string Url { get; private set; }

        readonly string statePath;
        string savedJson;
        HttpListener listener;

        public StandInServer(string statePath)
        {
            this.statePath = statePath;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "GameData.json");
            Data = JObject.Parse(File.ReadAllText(dataPath));
            if (statePath != null && File.Exists(statePath))
            {
                savedJson = File.ReadAllText(statePath);
                Players = JsonConvert.DeserializeObject<Dictionary<string, PlayerState>>(savedJson, JsonSettings)
                          ?? new Dictionary<string, PlayerState>();
            }
            Routes = new Dictionary<string, Func<RequestContext, object>>
            {
                ["POST register"] = Register,
                ["GET possessions"] = c => c.Player,
            };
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
                string json = JsonConvert.SerializeObject(Players, Formatting.Indented, JsonSettings);
                if (json == savedJson || statePath == null) return;
                string dir = Path.GetDirectoryName(Path.GetFullPath(statePath));
                Directory.CreateDirectory(dir);
                File.WriteAllText(statePath, json);
                savedJson = json;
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
            state.Registered = DateTime.UtcNow;
            Players[c.PlayerId] = state;
            c.Player = state;
            return state;
        }
    }
}
