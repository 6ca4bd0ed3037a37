// A stand-in for the game's web API, not the real server: an HttpListener on 127.0.0.1 (the port is a
// setting) that answers the endpoints the library calls from the data files beside it, and keeps in
// memory what later answers read. Start it with: dotnet run --project stubs/ApiServer -- --port 5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralvitra.Stubs
{
    /// <summary>
    /// Answers HTTP requests on the listener's prefix with JSON built from files read in Reset:
    /// users.json, elements.json and each table-*.json keyed by GameTableId. Table changes, saved
    /// setups, chat messages and a request log are kept in memory. Each request is logged and
    /// answered under one lock. auth/credentials signs in the user found by login with any
    /// non-empty password, and every other path gets 401 until then. Answer dispatches by regular
    /// expression and hands table paths to TableAnswer. Full expands manifest and player ids and
    /// turns object fields into JSON strings.
    /// </summary>
    public class ApiServer : IDisposable
    {
        private static readonly string[] PropertyNames =
            { null, "Position", "Rotation", "BottomFace", "DeckId", "Elements", "Seat", "Scale", "Locked", "CounterValue", "SeatColor", "IsVisible" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly string _dataFolder;
        private JArray _users;
        private JArray _elements;
        private readonly Dictionary<long, JObject> _tables = new Dictionary<long, JObject>();
        private readonly Dictionary<long, JObject> _savedSetups = new Dictionary<long, JObject>();
        private readonly Dictionary<long, JArray> _messages = new Dictionary<long, JArray>();
        private readonly List<string> _requests = new List<string>();
        private int _nextElementId;
        private JObject _user;

        public ApiServer(int port, string dataFolder = null)
        {
            Port = port;
            _dataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data");
            Reset();
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// Back to the content of the data files; whoever is signed in stays signed in.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _users = JArray.Parse(File.ReadAllText(Path.Combine(_dataFolder, "users.json")));
                _elements = JArray.Parse(File.ReadAllText(Path.Combine(_dataFolder, "elements.json")));
                foreach (var file in Directory.GetFiles(_dataFolder, "table-*.json"))
                {
                    var table = JObject.Parse(File.ReadAllText(file));
                    _tables[(long)table["GameTableId"]] = table;
                }
                _nextElementId = 5000;
                _savedSetups.Clear();
                _messages.Clear();
            }
        }

        public int Port { get; private set; }

        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>
        /// Every request as "METHOD path body", in the order they came.
        /// </summary>
        public string[] Requests
        {
            get { lock (_lock) return _requests.ToArray(); }
        }

        public static void Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);

            using (var server = new ApiServer(port))
            {
                server.Start();
                Console.WriteLine("Stand-in web API listening on " + server.Url);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// The table as the server holds it now, for a look from outside.
        /// </summary>
        public JObject Table(long id)
        {
            lock (_lock) return (JObject)_tables[id].DeepClone();
        }

        public JArray Messages(long tableId)
        {
            lock (_lock) return MessagesOf(tableId);
        }

        public void SignOut()
        {
            lock (_lock) _user = null;
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }

            int status;
            JToken answer;
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                var path = Regex.Replace(context.Request.Url.AbsolutePath, "/+", "/").Trim('/');
                lock (_lock)
                {
                    _requests.Add(context.Request.HttpMethod + " " + path + " " + text);
                    answer = Answer(context.Request.HttpMethod, path, context.Request.QueryString, text.Length == 0 ? null : JToken.Parse(text), out status);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = new JObject { ["Error"] = ex.Message };
            }

            var bytes = Encoding.UTF8.GetBytes((answer ?? new JObject()).ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken Answer(string method, string path, System.Collections.Specialized.NameValueCollection query, JToken body, out int status)
        {
            status = 200;
            Match m;
            if (path == "auth/credentials")
            {
                var user = _users.FirstOrDefault(u => (string)u["Login"] == (string)body?["login"]);
                if (user == null || string.IsNullOrEmpty((string)body["password"]))
                {
                    status = 401;
                    return null;
                }
                _user = (JObject)user;
                return new JObject { ["SessionId"] = Guid.NewGuid().ToString("N"), ["UserName"] = user["DisplayName"] };
            }
            if (_user == null)
            {
                status = 401;
                return null;
            }
            int userId = (int)_user["Id"];

            if (path == "users/me")
                return new JObject { ["IsAuthenticated"] = true, ["UserId"] = userId, ["DisplayName"] = _user["DisplayName"], ["AvatarUri"] = _user["AvatarUri"] };
            if ((m = Regex.Match(path, @"^users/(\d+)$")).Success)
            {
                var user = UserById(long.Parse(m.Groups[1].Value));
                return user == null ? NotFound(out status) : new JObject { ["User"] = new JObject { ["Id"] = user["Id"], ["DisplayName"] = user["DisplayName"], ["Properties"] = new JObject { ["AvatarImageUrl"] = user["AvatarUri"] } } };
            }
            if (method == "GET" && (m = Regex.Match(path, @"^elements/(\d+)/manifest$")).Success)
            {
                var manifest = ManifestById(long.Parse(m.Groups[1].Value));
                return manifest == null ? NotFound(out status) : new JObject { ["Manifest"] = new JArray(manifest) };
            }
            if ((m = Regex.Match(path, @"^setups/(\d+)/manifest$")).Success)
            {
                var table = _tables.Values.FirstOrDefault(t => (long)t["SetupId"] == long.Parse(m.Groups[1].Value));
                return table == null ? NotFound(out status) : SetupAnswer(table);
            }
            if ((m = Regex.Match(path, @"^setups/(\d+)/(save|preview|elements/create|seat/(\d+)/camera/save)$")).Success)
            {
                var table = _tables.Values.FirstOrDefault(t => (long)t["SetupPublicId"] == long.Parse(m.Groups[1].Value));
                if (table == null) return NotFound(out status);
                if (m.Groups[2].Value == "elements/create")
                    return new JObject { ["Id"] = _nextElementId++ };
                if (m.Groups[2].Value == "preview")
                    return new JObject();
                var setup = (JObject)SetupAnswer(table);
                if (m.Groups[2].Value == "save")
                {
                    setup["Elements"] = body["Elements"];
                    setup["ZeroCamera"] = body["ZeroCamera"];
                    setup["SetupSettings"] = body["Settings"];
                    foreach (var seat in body["Seats"] ?? new JArray())
                    {
                        var held = setup["Seats"].FirstOrDefault(s => (int)s["Position"] == (int)seat["Position"]);
                        if (held == null) ((JArray)setup["Seats"]).Add(held = new JObject { ["Position"] = seat["Position"] });
                        held["Color"] = seat["Color"];
                        held["DefaultCamera"] = seat["DefaultCamera"];
                        held["Elements"] = seat["Elements"];
                    }
                }
                else
                    setup["Seats"].First(s => (int)s["Color"] == int.Parse(m.Groups[3].Value))["DefaultCamera"] = body["CameraSettings"];
                _savedSetups[(long)table["SetupPublicId"]] = setup;
                return new JObject();
            }
            if ((m = Regex.Match(path, @"^(tables|setups)/(\d+)/gameserver/suggest$")).Success)
                return new JObject { ["gameServerUrl"] = "127.0.0.1:" + Port };
            if ((m = Regex.Match(path, @"^tables/(\d+)/(.*)$")).Success)
            {
                JObject table;
                if (!_tables.TryGetValue(long.Parse(m.Groups[1].Value), out table))
                    return NotFound(out status);
                return TableAnswer(table, method, m.Groups[2].Value, body, userId, out status);
            }
            if (Regex.IsMatch(path, @"^(users/registerdemo|users/current/session/(ping|close)|security/session/attach/\w+|users|friends/(add|remove)/\d+|users/current/achievements/steam|groups/\d+|elements/\w+(/\d+)?|support/bugs/submit)$"))
                return new JObject();
            if (path == "subscriptions/steam/finalize")
                return new JObject { ["IsAuthorized"] = false };
            return NotFound(out status);
        }

        private JToken TableAnswer(JObject table, string method, string path, JToken body, int userId, out int status)
        {
            status = 200;
            var seats = (JArray)table["Seats"];
            var now = DateTime.UtcNow;
            Match m;
            switch (path)
            {
                case "party/current/manifest":
                case "party/current/start":
                    if (path.EndsWith("start")) SetStatus(table, 15);
                    return Full(table);
                case "party/current/pause": return SetStatus(table, 20);
                case "party/current/finish": return SetStatus(table, 25);
                case "party/current/reset": return SetStatus(table, 10);
                case "party/current/finish/confirm":
                    table["Scores"] = body["Scores"];
                    return SetStatus(table, 30);
                case "party/current/elements/create":
                    return new JObject { ["Id"] = _nextElementId++ };
                case "party/current/state/update":
                    foreach (var state in body["States"])
                    {
                        var element = table["Elements"].FirstOrDefault(e => (int)e["GameSetupElementId"] == (int)state["GameSetupElementId"]);
                        if (element == null)
                            ((JArray)table["Elements"]).Add(element = new JObject { ["GameSetupElementId"] = state["GameSetupElementId"], ["ElementId"] = 0, ["Properties"] = new JObject() });
                        var value = state["Value"].Type == JTokenType.Null ? JValue.CreateNull() : JToken.Parse((string)state["Value"]);
                        if ((int)state["Property"] == 1000)
                        {
                            element["ElementId"] = value;
                            if (!table["Manifest"].Any(id => id.Equals(value))) ((JArray)table["Manifest"]).Add(value);
                        }
                        else
                            element["Properties"][PropertyNames[(int)state["Property"]]] = value;
                    }
                    return new JObject();
                case "party/current/turn":
                    table["TurnbasedStateInfo"]["CurrentPlayerColor"] = body["PlayerColor"];
                    table["TurnbasedStateInfo"]["CurrentPlayerModificationTime"] = now;
                    return new JObject { ["ModificationTimeUtc"] = now, ["PlayerTurnTime"] = new JObject() };
                case "party/current/turnstep":
                    table["TurnbasedStateInfo"]["CurrentStepIdx"] = body["StepIdx"];
                    return new JObject { ["ModificationTimeUtc"] = now };
                case "seat/add":
                    var color = Enumerable.Range(1, 8).First(c => !seats.Any(s => (int)s["Color"] == c));
                    seats.Add(new JObject { ["Position"] = seats.Count + 1, ["Color"] = color, ["Elements"] = new JArray(), ["Cameras"] = new JArray(), ["HistoryTextStatuses"] = new JArray() });
                    return SeatsAnswer(table);
                case "seats/shuffle":
                case "players/shuffle":
                    var key = path == "seats/shuffle" ? "Color" : "PlayerId";
                    var values = seats.Select(s => s[key]).OrderBy(v => _random.Next()).ToArray();
                    for (int i = 0; i < seats.Count; i++) seats[i][key] = values[i];
                    return SeatsAnswer(table);
                case "players/current/cameras/save":
                    var own = seats.FirstOrDefault(s => (int?)s["PlayerId"] == userId);
                    if (own != null) own["Cameras"] = JArray.Parse((string)body["CameraSettings"]);
                    return new JObject();
                case "textstatus":
                    var statusSeat = seats.First(s => (int)s["Position"] == (int)body["SeatPosition"]);
                    statusSeat["CurrentTextStatus"] = new JObject { ["Type"] = body["StatusType"], ["Idx"] = body["StatusIndex"], ["Text"] = body["StatusText"] };
                    if (!string.IsNullOrEmpty((string)body["StatusText"])) ((JArray)statusSeat["HistoryTextStatuses"]).Add(body["StatusText"]);
                    return new JObject { ["HistoryTextStatuses"] = statusSeat["HistoryTextStatuses"] };
                case "messages":
                    var messages = MessagesOf((long)table["GameTableId"]);
                    if (method == "GET") return messages;
                    messages.Add(new JObject { ["Id"] = messages.Count + 1, ["UserDisplayName"] = _user["DisplayName"], ["UserId"] = userId, ["Message"] = body["Message"], ["Color"] = body["Color"], ["TimestampUtc"] = now, ["EntryType"] = 0 });
                    return new JObject();
                case "abandon":
                case "friends":
                case "party/current/tracktime":
                case "notifications/userenteredgame":
                case "notifications/userleftgame":
                    return new JObject();
            }
            if ((m = Regex.Match(path, @"^party/current/elements/(\d+)/remove$")).Success)
            {
                table["Elements"].FirstOrDefault(e => (int)e["GameSetupElementId"] == int.Parse(m.Groups[1].Value))?.Remove();
                return new JObject();
            }
            if ((m = Regex.Match(path, @"^delegatehost/(\d+)$")).Success)
            {
                var host = UserById(long.Parse(m.Groups[1].Value));
                if (host == null) return NotFound(out status);
                table["HostUserId"] = host["Id"];
                table["HostUserName"] = host["DisplayName"];
                return new JObject { ["Players"] = Players(table), ["HostUserId"] = host["Id"], ["HostUserName"] = host["DisplayName"] };
            }
            if ((m = Regex.Match(path, @"^seat/(\d+)/(join|leave|color|remove)$")).Success)
            {
                var seat = seats.FirstOrDefault(s => (int)s["Position"] == int.Parse(m.Groups[1].Value));
                if (seat == null) return NotFound(out status);
                switch (m.Groups[2].Value)
                {
                    case "join":
                        // A user plays at one table at a time.
                        if (_tables.Values.Any(t => t != table && t["Seats"].Any(s => (int?)s["PlayerId"] == userId)))
                        {
                            status = 550;
                            return null;
                        }
                        foreach (var held in seats.Where(s => (int?)s["PlayerId"] == userId)) held["PlayerId"] = null;
                        seat["PlayerId"] = userId;
                        if (!table["Players"].Any(p => (int)p == userId)) ((JArray)table["Players"]).Add(userId);
                        break;
                    case "leave":
                        seat["PlayerId"] = null;
                        break;
                    case "color":
                        seat["Color"] = body["Color"];
                        break;
                    case "remove":
                        seat.Remove();
                        foreach (var above in seats.Where(s => (int)s["Position"] > int.Parse(m.Groups[1].Value)))
                            above["Position"] = (int)above["Position"] - 1;
                        break;
                }
                return SeatsAnswer(table);
            }
            return NotFound(out status);
        }

        private static JToken NotFound(out int status)
        {
            status = 404;
            return null;
        }

        private JObject SetStatus(JObject table, int partyStatus)
        {
            table["Status"] = partyStatus;
            table["StatusModificationTimeUtc"] = DateTime.UtcNow;
            return new JObject
            {
                ["GameTableId"] = table["GameTableId"], ["GamePartyId"] = table["GamePartyId"], ["Status"] = partyStatus,
                ["StatusModificationTimeUtc"] = table["StatusModificationTimeUtc"], ["Scores"] = table["Scores"]
            };
        }

        /// <summary>
        /// The table as the library reads it: manifests, players and the JSON-in-string fields
        /// filled in from the data's plain form.
        /// </summary>
        private JObject Full(JObject table)
        {
            var answer = (JObject)table.DeepClone();
            answer["Manifest"] = new JArray(table["Manifest"].Select(id => ManifestById((long)id)).Where(x => x != null));
            answer["Players"] = Players(table);
            answer["Elements"] = new JArray(table["Elements"].Select(e => new JObject { ["GameSetupElementId"] = e["GameSetupElementId"], ["ElementId"] = e["ElementId"], ["Properties"] = Text(e["Properties"]) }));
            answer["ZeroCamera"] = Text(table["ZeroCamera"]);
            answer["Seats"] = Seats(table);
            return answer;
        }

        private JToken SetupAnswer(JObject table)
        {
            JObject saved;
            if (_savedSetups.TryGetValue((long)table["SetupPublicId"], out saved)) return saved;
            var setup = Full(table);
            foreach (var seat in setup["Seats"]) seat["Elements"] = new JArray(table["Elements"].Where(e => (int?)e["Properties"]["Seat"] == (int)seat["Position"]).Select(e => e["GameSetupElementId"]));
            return setup;
        }

        private JObject SeatsAnswer(JObject table)
        {
            return new JObject { ["Seats"] = Seats(table), ["Players"] = Players(table) };
        }

        private JArray Seats(JObject table)
        {
            var seats = (JArray)table["Seats"].DeepClone();
            foreach (var seat in seats) seat["DefaultCamera"] = Text(seat["DefaultCamera"]);
            return seats;
        }

        private JArray Players(JObject table)
        {
            return new JArray(table["Players"].Select(id => UserById((long)id)).Select(u => new JObject { ["UserId"] = u["Id"], ["DisplayName"] = u["DisplayName"], ["AvatarUri"] = u["AvatarUri"] }));
        }

        private static JToken Text(JToken value)
        {
            return value == null || value.Type == JTokenType.Null || value.Type == JTokenType.String ? value : value.ToString(Formatting.None);
        }

        private JArray MessagesOf(long tableId)
        {
            JArray messages;
            if (!_messages.TryGetValue(tableId, out messages)) _messages[tableId] = messages = new JArray();
            return messages;
        }

        private JToken UserById(long id)
        {
            return _users.FirstOrDefault(u => (long)u["Id"] == id);
        }

        private JToken ManifestById(long id)
        {
            return _elements.FirstOrDefault(e => (long)e["ElementId"] == id);
        }
    }
}
