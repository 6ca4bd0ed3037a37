// The start: does the host's part that a game client's scripts play (configure Config, hand in a JSON
// converter and a logger, install the web client factory, sign in, load, pump the frames, start),
// then prints what was loaded and unloads.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Ralvitra.Client;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Example
{
    /// <summary>
    /// Drives the client library from a console process in the order it needs. Host.Configure fills
    /// Config with a logger, a JSON converter built on Newtonsoft.Json, the platform and the
    /// factories, then installs the web client factory. SignIn and Load start requests and then
    /// wait in Pump, which runs Model.Update and the event queue about every 10 ms until a
    /// condition holds or the time runs out. Events reach this code only through EventManager
    /// subscriptions, and each AnyEventProcessor stays subscribed until it is unsubscribed. Main
    /// reads name/value pairs from the command line, picks one of five load calls by mode, prints
    /// the model and unloads it.
    /// </summary>
    public class NewtonsoftJsonConverter : IJsonConverter
    {
        public string From<T>(T obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public T To<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Writes to standard error, which keeps log lines apart from what Main prints to standard
    /// output. Update does nothing because each line is written at once.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Debug and info lines are written only when verbose; warnings and errors always.
        /// </summary>
        public bool Verbose { get; set; }

        public void Debug(object message) { Write("debug", message, null, Verbose); }
        public void Debug(object message, Exception exception) { Write("debug", message, exception, Verbose); }
        /// <summary>
        /// string.Format runs before Verbose is checked, so a format that does not match its
        /// arguments throws even when nothing would be shown.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { Write("debug", string.Format(format, args), null, Verbose); }
        public void Info(object message) { Write("info", message, null, Verbose); }
        public void Info(object message, Exception exception) { Write("info", message, exception, Verbose); }
        public void InfoFormat(string format, params object[] args) { Write("info", string.Format(format, args), null, Verbose); }
        public void Warn(object message) { Write("warn", message, null, true); }
        public void Warn(object message, Exception exception) { Write("warn", message, exception, true); }
        public void WarnFormat(string format, params object[] args) { Write("warn", string.Format(format, args), null, true); }
        public void Error(object message) { Write("error", message, null, true); }
        public void Error(object message, Exception exception) { Write("error", message, exception, true); }
        public void ErrorFormat(string format, params object[] args) { Write("error", string.Format(format, args), null, true); }
        /// <summary>
        /// WhoCalls logs at debug level, so it is shown only when verbose.
        /// </summary>
        public void WhoCalls(object message) { Write("debug", message, null, Verbose); }
        public void Update() { }

        private static void Write(string level, object message, Exception exception, bool shown)
        {
            // An exception adds only its Message, not its type or stack trace. A null message
            // prints as nothing after the level tag, since string concatenation treats null as
            // empty.
            if (shown) Console.Error.WriteLine("[" + level + "] " + message + (exception != null ? " " + exception.Message : ""));
        }
    }

    /// <summary>
    /// Calls back for every event of the library, by the names in Model.Events.
    /// </summary>
    public class AnyEventProcessor : EventProcessor
    {
        private readonly Action<Event> _action;

        /// <summary>
        /// Subscribes in the constructor, so the processor gets events as soon as it exists. It
        /// keeps getting them until it is passed to EventManager.Instance.Unsubscribe.
        /// </summary>
        public AnyEventProcessor(Action<Event> action)
        {
            _action = action;
            // IsLiteral keeps only const fields. Each value is cast to string, so a const of
            // another type would throw InvalidCastException here.
            foreach (var field in typeof(Model.Events).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                EventManager.Instance.Subscribe(this, (string)field.GetValue(null));
        }

        public override bool Process(Event e)
        {
            _action(e);
            return true;
        }
    }

    public static class Host
    {
        /// <summary>
        /// Read through Config on every access, so Configure must run before anything touches
        /// Model.
        /// </summary>
        public static Model Model { get { return Config.Instance.Model; } }

        /// <summary>
        /// Once per process, before any load.
        /// </summary>
        public static void Configure(string apiUrl, ILogger logger)
        {
            Config.Instance.Log = logger;
            Config.Instance.JsonConverter = new NewtonsoftJsonConverter();
            Config.Instance.ApiUrl = apiUrl;
            // Fixed to Standalone whatever machine runs this.
            Config.Instance.Platform = UnityPlatformType.Standalone;
            Config.Instance.ConnectionFactory = new GameConnectionFactory();
            Config.Instance.StateProviderFactory = new GameStateProviderFactory();
            WebClientFactorySimple.Install();
        }

        /// <summary>
        /// Signs in and takes the user from users/me as the local player; false when refused.
        /// </summary>
        public static bool SignIn(string login, string password)
        {
            // done is set by either callback, so Pump stops on failure as well as on success. The
            // Error check afterwards tells the two apart.
            IWebClient done = null;
            var signIn = ApiExtension.Login(login, password);
            signIn.OnComplete += (s, e) => done = (IWebClient)s;
            signIn.OnError += (s, e) => done = (IWebClient)s;
            signIn.Execute();
            // On timeout done is still null, and the || stops before done.Error is read.
            if (!Pump(() => done != null) || done.Error != null) return false;

            ApiExtension.CurrentUserResponse user = null;
            var me = ApiExtension.CurrentUser();
            // Only OnComplete is handled. A failed users/me request leaves user null, so Pump
            // waits out its 10-second timeout and SignIn returns false. An answer with no UserId
            // also gives false.
            me.OnComplete += (s, e) => user = ((IWebClient)s).Result<ApiExtension.CurrentUserResponse>();
            me.Execute();
            if (!Pump(() => user != null) || !user.UserId.HasValue) return false;

            Model.CurrentPlayer.Id = user.UserId.Value;
            Model.CurrentPlayer.DisplayName = user.DisplayName;
            Model.CurrentPlayer.AvatarUri = user.AvatarUri;
            return true;
        }

        /// <summary>
        /// Runs frames (Model.Update and the event queue) until the condition holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> done, int milliseconds = 10000)
        {
            // Each pass updates the model, processes queued events, then tests the condition, so
            // even a condition that is already true costs one frame.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                Model.Update();
                EventManager.Instance.ProcessQueue();
                if (done()) return true;
                // The time is checked after the condition. With the default 10000 ms and the 10 ms
                // sleep, a stalled wait gives up after at most about 1000 passes.
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs a load and pumps until Model.Loaded; then starts the model.
        /// </summary>
        public static bool Load(Action load, bool start = true)
        {
            bool loaded = false;
            // Subscribed before load is called, so it is in place however soon ModelLoaded is
            // raised. The |= keeps loaded true once that event has been seen.
            var processor = new AnyEventProcessor(e => loaded |= e.Name == Model.Events.ModelLoaded);
            load();
            var ok = Pump(() => loaded);
            // Unsubscribes whether or not the load succeeded.
            EventManager.Instance.Unsubscribe(processor);
            if (ok && start) Model.Start();
            return ok;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string api = Argument(args, "--api", "http://127.0.0.1:5080/");
            string mode = Argument(args, "--mode", "table");
            // The default id depends on mode: setup gives 10, preview gives 1001, and any other
            // mode gives 100. long.Parse throws on a non-numeric --id.
            long id = long.Parse(Argument(args, "--id", mode == "setup" ? "10" : mode == "preview" ? "1001" : "100"));

            Host.Configure(api, new ConsoleLogger { Verbose = args.Contains("--verbose") });
            if (!Host.SignIn(Argument(args, "--login", "hanna"), Argument(args, "--password", "secret")))
            {
                Console.WriteLine("Sign-in refused by " + api);
                return 1;
            }
            // Subscribed after sign-in, so it prints the events of the load and of the half second
            // after it.
            var printer = new AnyEventProcessor(e => Console.WriteLine("event " + e.Name));

            var model = Host.Model;
            Action load;
            switch (mode)
            {
                case "demo": load = () => model.LoadDemo(id); break;
                case "demotable": load = () => model.LoadDemoTable(id); break;
                case "setup": load = () => model.LoadSetup(id); break;
                case "preview": load = () => model.LoadPreview(id); break;
                // Any mode other than the four named ones, including the default table, loads a
                // table.
                default: load = () => model.LoadTable(id); break;
            }
            if (!Host.Load(load))
            {
                Console.WriteLine("Nothing loaded from " + api + " for " + mode + " " + id);
                return 1;
            }
            // A condition that is never true makes Pump run frames for the full time, here about
            // half a second, so events queued after loading are still processed and printed. The
            // false result is ignored.
            Host.Pump(() => false, 500);
            EventManager.Instance.Unsubscribe(printer);

            // Info may be null, and then an empty title is printed.
            Console.WriteLine("Loaded " + model.Mode + " " + model.ContentId + ": " + (model.Info != null ? model.Info.Title : ""));
            foreach (var element in model.Elements)
                Console.WriteLine("element " + element.Id + " " + element.GetElementType() + " at (" + element.State.Position.X + ", " +
                    element.State.Position.Y + ", " + element.State.Position.Z + ") face " + element.State.BottomFace);
            foreach (var seat in model.Seats)
                Console.WriteLine("seat " + seat.PositionNo + " " + seat.Color + ": " + (seat.Player != null ? seat.Player.DisplayName : "free"));
            if (model.CurrentGame != null && model.CurrentGame.CurrentParty != null)
                Console.WriteLine("party " + model.CurrentGame.CurrentParty.Status);
            if (model.TurnControl != null && model.TurnControl.State != null)
                Console.WriteLine("turn " + model.TurnControl.State.CurrentPlayerColor + ", step " + model.TurnControl.State.CurrentStepIdx);

            model.Unload();
            // Runs frames for about 0.3 s after Unload, so the work it queues is processed before
            // Main returns.
            Host.Pump(() => false, 300);
            return 0;
        }

        private static string Argument(string[] args, string name, string fallback)
        {
            // Uses the value after the first match of name. A name that is missing, or that is the
            // last argument, gives the fallback. For example, {"--mode","setup"} gives "setup",
            // while {"--mode"} alone gives the fallback.
            var at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : fallback;
        }
    }
}
