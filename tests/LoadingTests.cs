/*
 * Checks how the Model loads each mode: game table, demo, demo table, setup editor and one-element
 * preview. It also checks what a failed load leaves behind and how the session, the connection and
 * the game-server lookup behave around a load. Stand.LoadTable and Stand.Load bring the Model to a
 * loaded table before the assertions. Several tests read what the client sent with Stand.Received;
 * some expected texts end partway through a body.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Loading and the session, against the stand-in web API.
    /// </summary>
    public class LoadingTests : StandTest
    {
        [Fact]
        public void LoadTableBuildsTheTableFromTheAnswer()
        {
            Stand.LoadTable();

            Assert.Equal(ModelMode.Game, Model.Mode);
            // The setup and demo loads show the same count of 17.
            Assert.Equal(17, Model.Elements.Count);
            Assert.Equal(new[] { 5, 6 }, ((Deck)Stand.Element(7)).DeckState.Elements);
            Assert.Equal(10, Stand.Element(8).State.DeckId);
            Assert.NotNull(Model.Table);
            Assert.NotNull(Model.GameSkybox);
            Assert.Equal(5, ((Counter)Stand.Element(12)).CounterState.CounterValue);
            // Seats are ordered Blue then Red; the current player has the first seat and the
            // second is free.
            Assert.Equal(new[] { SeatColor.Blue, SeatColor.Red }, Model.Seats.Select(s => s.Color));
            Assert.Same(Model.CurrentPlayer, Model.Seats[0].Player);
            Assert.Null(Model.Seats[1].Player);
            Assert.Equal(GamePartyStatus.Playing, Model.CurrentGame.CurrentParty.Status);
            Assert.Equal(SeatColor.Blue, Model.TurnControl.State.CurrentPlayerColor);
            Assert.Equal(0, Model.TurnControl.State.CurrentStepIdx);
            Assert.Equal(1L, Model.HostUserId);
        }

        [Fact]
        public void LoadingATableTheServerDoesNotHaveLoadsNothing()
        {
            using (var recorder = new Recorder())
            {
                // The server does not know table 999, so ModelLoaded does not come within 1500 ms
                // and no elements or seats are built.
                Model.LoadTable(999);
                Assert.False(recorder.Await(Events.ModelLoaded, 1500));
            }
            Assert.Empty(Model.Elements);
            Assert.Empty(Model.Seats);
        }

        [Fact]
        public void DemoIsLocalAndTheDemoTableIsADemoGame()
        {
            Stand.Load(() => Model.LoadDemo(100));
            Assert.Equal(ModelMode.Demo, Model.Mode);
            Assert.True(Model.CurrentPlayer.IsMaster);
            Assert.Equal(17, Model.Elements.Count);

            // LoadDemoTable switches to DemoGame mode with the same 17 elements.
            Stand.Load(() => Model.LoadDemoTable(100));
            Assert.Equal(ModelMode.DemoGame, Model.Mode);
            Assert.Equal(17, Model.Elements.Count);
        }

        [Fact]
        public void LoadSetupBuildsTheSetupEditor()
        {
            Stand.Load(() => Model.LoadSetup(10));

            Assert.Equal(ModelMode.Setup, Model.Mode);
            // Loading setup 10 yields a setup whose PublicId is 11, so the argument and the public
            // id differ.
            Assert.Equal(11, Model.Setup.PublicId);
            Assert.Equal("Harvest, two players", Model.Setup.Title);
            Assert.Equal(2, Model.Seats.Count);
            Assert.Equal(17, Model.Elements.Count);
            Assert.Equal(40f, Model.Seats[0].DefaultCamera.Position.Y);
        }

        [Fact]
        public void LoadPreviewShowsOneElement()
        {
            Stand.Load(() => Model.LoadPreview(1005));

            var die = Assert.Single(Model.Elements);
            Assert.Equal(GameElementType.Dice, die.GetElementType());
            Assert.Equal("Die", Model.Info.Title);
        }

        [Fact]
        public void ReloadSwitchAndUnloadTalkToTheSession()
        {
            Stand.LoadTable();
            // The last ping starts at tick 0 and the tick count is the machine's uptime: within its
            // first three minutes up, the first ping waits until then.
            Assert.True(Stand.Received("POST users/current/session/ping", Math.Max(5000, 185000 - Environment.TickCount)));
            // The local position is changed so the reload can be seen restoring the server's
            // value, X = -10.
            Stand.Element(1).State.Position = new Vector3(1, 1, 1);

            Stand.Load(() => Model.ReloadCurrentTable());
            Assert.Equal(-10f, Stand.Element(1).State.Position.X);

            Stand.Load(() => Model.LoadAnotherTable(ModelMode.Demo, 100));
            Assert.Equal(ModelMode.Demo, Model.Mode);

            Stand.LoadTable();
            // PrepareTableForReload closes the session on the server, empties the elements and
            // drops the connection.
            Model.PrepareTableForReload();
            Assert.True(Stand.Received("POST users/current/session/close"));
            Assert.Empty(Model.Elements);
            Assert.Null(Model.Connection);
        }

        [Fact]
        public void TheSuggestedGameServerIsTakenBeforeTheLoad()
        {
            using (var recorder = new Recorder())
            {
                Model.SetMode(ModelMode.Game);
                Model.GetNearestServerAddress(100);
                Assert.True(recorder.Await(Events.SuggestedServerAquired));
                // The lookup stores the suggested address in Config.Instance.PhotonAddress, here
                // the local server's port.
                Assert.Equal("127.0.0.1:" + Stand.Server.Port, Config.Instance.PhotonAddress);

                Model.LoadSteamOsxTable(ModelMode.Game, 200);
                Assert.True(recorder.Await(Events.ModelLoaded));
            }
            // LoadSteamOsxTable makes table 200 the ContentId.
            Assert.Equal(200L, Model.ContentId);

            // A lookup that fails goes on with the address there is.
            Stand.SignedOut(() =>
            {
                using (var recorder = new Recorder())
                {
                    // Signed out, the lookup fails but still raises SuggestedServerAquired, so the
                    // load can go on.
                    Model.GetNearestServerAddress(100);
                    Assert.True(recorder.Await(Events.SuggestedServerAquired));
                }
            });
        }

        [Fact]
        public void StartMakesThePlayerAnOnlineMasterAndAnnouncesTheEntry()
        {
            Stand.Server.Reset();
            using (var recorder = new Recorder())
            {
                Assert.True(Ralvitra.Example.Host.Load(() => Model.LoadTable(100), false));
                // Start makes the loaded player online and master, after which UpdateTurnbased is
                // raised.
                Model.Start();
                Assert.True(recorder.Await(Events.UpdateTurnbased));
            }
            Assert.True(Model.CurrentPlayer.IsOnline);
            Assert.True(Model.CurrentPlayer.IsMaster);
            // Only the first start of the process announces the entry: the shared setup's.
            Assert.True(Stand.Received("POST tables/100/notifications/userenteredgame"));
        }

        [Fact]
        public void DisconnectAndReconnectMakeANewConnection()
        {
            Stand.LoadTable();
            var first = Model.Connection;
            using (var recorder = new Recorder())
            {
                Model.Disconnect();
                // Pump waits up to 3000 ms for two notices; its result is not asserted because the
                // array comparison below reports what arrived.
                Stand.Pump(() => recorder.Of(Events.ConnectionStateNotification).Length >= 2, 3000);
                var states = recorder.Of(Events.ConnectionStateNotification).Select(e => (ConnectionNotification)e.Value).ToArray();
                Assert.Equal(new[] { ConnectionNotification.Disconnected, ConnectionNotification.ReconnectedLite }, states);
            }
            // A new connection object replaces the first, which is kept so it can be used once
            // more.
            Assert.NotSame(first, Model.Connection);
            // The closed connection still takes a notification to all.
            first.Notify((byte)Notifications.NotificationCode.ElementFlipped, new System.Collections.Hashtable(), true, true);

            using (var recorder = new Recorder())
            {
                // The state is set to Disconnected before Reconnect is called; afterwards the
                // connection is Joined again.
                Model.Connection.State = ConnectionState.Disconnected;
                Model.Reconnect();
                Assert.True(Stand.Pump(() => recorder.Of(Events.ConnectionStateNotification).Length >= 2, 3000));
            }
            Assert.Equal(ConnectionState.Joined, Model.Connection.State);
        }

        [Fact]
        public void APatchManifestReachesLoadedAndLaterElements()
        {
            Stand.LoadTable();
            Model.ParsePatchManifest("[{\"ElementId\":1001,\"FrontMagneticMap\":{\"Circles\":[{\"Center\":{\"X\":0,\"Y\":0},\"MagneticPoint\":{\"X\":0,\"Y\":0},\"Radius\":1}]}}]");

            // Element 1 picks up the one magnetic circle the patch gives manifest 1001; element 11
            // gets none.
            Assert.Single(Stand.Element(1).MagneticPoints);
            Assert.Null(Stand.Element(11).MagneticPoints);
            using (var recorder = new Recorder())
            {
                var id = Model.AddElement(1001, new Vector3(), new Vector3());
                Assert.True(recorder.Await(Events.ElementAdded));
                // An element added after the patch with manifest 1001 gets the same single point.
                Assert.Single(Model.Elements.Last().MagneticPoints);
            }
        }

        [Fact]
        public void SignInBuildersReachTheServer()
        {
            ApiExtension.CurrentUserResponse user = null;
            var me = ApiExtension.CurrentUser();
            // The result is read from the sender inside OnComplete; Pump then polls until it is
            // set.
            me.OnComplete += (s, e) => user = ((IWebClient)s).Result<ApiExtension.CurrentUserResponse>();
            me.Execute();
            Assert.True(Stand.Pump(() => user != null));
            Assert.Equal(1, user.UserId);
            Assert.Equal("Hanna Host", user.DisplayName);

            ApiExtension.CreateDemoLogin().Execute();
            ApiExtension.AttachSession().Execute();
            ApiExtension.PlayersById(new long[] { 1, 2 }).Execute();
            Assert.True(Stand.Received("POST users/registerdemo"));
            Assert.True(Stand.Received("POST security/session/attach/Client"));
            Assert.True(Stand.Received("POST users {\"PlayersId\":[1,2]}"));
            // Signing in with unknown credentials returns false.
            Assert.False(Ralvitra.Example.Host.SignIn("nobody", "secret"));
        }
    }
}
