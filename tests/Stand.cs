using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralvitra.Client.Notifications;
using Ralvitra.Example;
using Ralvitra.Services.Model;
using Ralvitra.Stubs;
using Xunit;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// The one process-wide setup the tests share, as the example joins the library: the stand-in
    /// web API on a free port, Config, the web client factory, the signed-in host, and a first table
    /// load and start.
    /// </summary>
    public static class Stand
    {
        public static readonly ApiServer Server;

        static Stand()
        {
            // The web client blocks a pool thread per request; the stand-in answers on pool threads too.
            ThreadPool.SetMinThreads(32, 32);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Server = new ApiServer(port);
            Server.Start();
            Host.Configure(Server.Url, new ConsoleLogger());
            WebClientFactory.Instance.OnBeforeRequest += (s, e) => Interlocked.Increment(ref Underway.Requests);
            WebClientFactory.Instance.OnAfterRequest += (s, e) => Interlocked.Decrement(ref Underway.Requests);
            Config.Instance.ConnectionFactory = new CapturingConnectionFactory();
            if (!Host.SignIn("hanna", "secret")) throw new InvalidOperationException("The stand-in refused the sign-in.");
            Load(() => Model.LoadTable(100));
        }

        /// <summary>
        /// The web requests underway. It stands apart from Stand: the pool threads count while Stand's
        /// own setup waits for their answers.
        /// </summary>
        private static class Underway
        {
            public static int Requests;
        }

        public static Model Model { get { return Host.Model; } }

        /// <summary>
        /// The stand-in back to its data files, then the load and Model.Start(). A request of the last test
        /// still underway is waited out first: it would land on the fresh table.
        /// </summary>
        public static void Load(Action load)
        {
            Assert.True(Pump(Settled), "The last test's requests did not end");
            Server.Reset();
            EventManager.Instance.ProcessQueue();
            Assert.True(Host.Load(load), "Model.Loaded did not come");
        }

        /// <summary>
        /// No web request queued or underway. The web client runs each request and its answer's handlers
        /// on a pool thread of its own, so a request made at once after another may overtake it.
        /// </summary>
        private static bool Settled()
        {
            return Underway.Requests == 0 && ThreadPool.PendingWorkItemCount == 0;
        }

        public static void LoadTable()
        {
            Load(() => Model.LoadTable(100));
        }

        public static bool Pump(Func<bool> done, int milliseconds = 10000)
        {
            return Host.Pump(done, milliseconds);
        }

        /// <summary>
        /// Waits until the stand-in got a request whose "METHOD path body" starts with the text.
        /// </summary>
        public static bool Received(string request, int milliseconds = 5000)
        {
            return Pump(() => Server.Requests.Any(r => r.StartsWith(request)), milliseconds);
        }

        /// <summary>
        /// Runs a step that sends a request and waits until the stand-in got it and its answer was handled.
        /// </summary>
        public static T Answered<T>(Func<T> step)
        {
            var count = Server.Requests.Length;
            var result = step();
            Assert.True(Pump(() => Server.Requests.Length > count && Settled()), "The request was not answered");
            return result;
        }

        /// <summary>
        /// Runs a step while the stand-in answers every request with 401, then signs the host in again.
        /// </summary>
        public static void SignedOut(Action step)
        {
            Server.SignOut();
            try
            {
                step();
            }
            finally
            {
                Assert.True(Host.SignIn("hanna", "secret"), "The stand-in refused the sign-in.");
            }
        }

        public static Element Element(int id)
        {
            return Model.Elements.First(e => e.Id == id);
        }

        /// <summary>
        /// The other player of the data files, joined as a network player.
        /// </summary>
        public static Player Peer()
        {
            Model.JoinNetworkPlayer(2, "Pavel Player", 2, "avatars/2.png", UnityPlatformType.Standalone, false);
            return Model.Players.First(p => p.Id == 2);
        }

        /// <summary>
        /// The other player takes the free seat, as their client announces it.
        /// </summary>
        public static Player SeatedPeer()
        {
            var peer = Peer();
            // JoinSeatNotification's keys: the seat position and the player.
            Deliver(NotificationCode.SeatJoined, peer, new Hashtable { [(byte)10] = 2, [(byte)20] = 2 });
            return peer;
        }

        /// <summary>
        /// The payload last sent under the code, as its Notify wrote it.
        /// </summary>
        public static IDictionary Sent(NotificationCode code)
        {
            return CapturingConnection.Sent(code);
        }

        /// <summary>
        /// A peer's notification reaching this client.
        /// </summary>
        public static void Deliver(NotificationCode code, Player from, IDictionary data)
        {
            new NotificationHandlers(Model).Handle((byte)code, from, data);
        }
    }

    /// <summary>
    /// The library's local connection, keeping a copy of every payload it is given to send.
    /// </summary>
    internal class CapturingConnection : Photon.SingleConnection
    {
        private static readonly List<KeyValuePair<byte, IDictionary>> s_sent = new List<KeyValuePair<byte, IDictionary>>();

        public CapturingConnection(Model model) : base(model)
        {
        }

        public static IDictionary Sent(NotificationCode code)
        {
            lock (s_sent) return s_sent.LastOrDefault(s => s.Key == (byte)code).Value;
        }

        public static int Count
        {
            get { lock (s_sent) return s_sent.Count; }
        }

        /// <summary>
        /// Everything sent since the count was the one given, in order.
        /// </summary>
        public static KeyValuePair<byte, IDictionary>[] Since(int count)
        {
            lock (s_sent) return s_sent.Skip(count).ToArray();
        }

        public override void Notify(byte eventCode, IDictionary data, bool reliable = true, bool sendAll = false)
        {
            lock (s_sent) s_sent.Add(new KeyValuePair<byte, IDictionary>(eventCode, new Hashtable(data)));
            base.Notify(eventCode, data, reliable, sendAll);
        }
    }

    public class CapturingConnectionFactory : GameConnectionFactory
    {
        public override GameConnection Create(Model model)
        {
            return new CapturingConnection(model);
        }
    }

    public abstract class StandTest
    {
        protected StandTest()
        {
            Assert.NotNull(Stand.Server);
        }

        protected static Model Model { get { return Stand.Model; } }
    }

    /// <summary>
    /// Records every event of the library while it lives.
    /// </summary>
    public sealed class Recorder : IDisposable
    {
        private readonly List<Event> _events = new List<Event>();
        private readonly AnyEventProcessor _processor;

        public Recorder()
        {
            // Events queued before the recording began go to whoever listened then.
            EventManager.Instance.ProcessQueue();
            _processor = new AnyEventProcessor(e => { lock (_events) _events.Add(e); });
        }

        public Event[] Of(string name)
        {
            lock (_events) return _events.Where(e => e.Name == name).ToArray();
        }

        /// <summary>
        /// The system notifications of one code, in the order they came.
        /// </summary>
        public Model.SystemNotificationData[] Notices(Model.SystemNotificationCode code)
        {
            return Of(Model.Events.SystemNotificationRaised).Select(e => (Model.SystemNotificationData)e.Value).Where(n => n.Code == code).ToArray();
        }

        public bool Await(string name, int milliseconds = 10000)
        {
            return Stand.Pump(() => Of(name).Length > 0, milliseconds);
        }

        public void Dispose()
        {
            EventManager.Instance.Unsubscribe(_processor);
        }
    }
}
