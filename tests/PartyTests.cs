/*
 * Drives one table's game party through the client model and checks each change against the status
 * and scores in the stand server's record of table 100. Each test starts from Stand.LoadTable and
 * acts through the party or through menu actions. It then asserts on a status reached through
 * Stand.Pump, or on notices and events a Recorder caught while in scope. The Party property reads
 * Model.CurrentGame.CurrentParty again on each access, so it follows any party the model replaces.
 */
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// The game party and its scores.
    /// </summary>
    public class PartyTests : StandTest
    {
        private static GameParty Party { get { return Model.CurrentGame.CurrentParty; } }

        /// <summary>
        /// Checks the game and the party for null first, because the condition may be evaluated
        /// while no game or party is set up; the tests assert on Pump's result.
        /// </summary>
        private static bool AwaitStatus(GamePartyStatus status)
        {
            return Stand.Pump(() => Model.CurrentGame != null && Party != null && Party.Status == status);
        }

        private static int ServerStatus()
        {
            // Reads the Status field of table 100 from the server's record and casts it to int, so
            // callers compare it with a GamePartyStatus cast the same way.
            return (int)Stand.Server.Table(100)["Status"];
        }

        [Fact]
        public void ThePartyGoesThroughItsStatuses()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Assert.True(Party.Pause());
                Assert.True(AwaitStatus(GamePartyStatus.Frozen));
                Assert.True(recorder.Await(Events.GameStatusChanged));
            }
            // The server check runs only after the recorder block has seen GameStatusChanged.
            Assert.Equal((int)GamePartyStatus.Frozen, ServerStatus());

            Assert.True(Party.Resume());
            Assert.True(AwaitStatus(GamePartyStatus.Playing));
            // A playing party cannot be started again.
            Assert.False(Party.Start());

            Assert.True(Stand.Answered(() => Party.Finish()));
            // Finish moves the server record to Scoring, not Finished; the client reaches Finished
            // only after ConfirmFinish with the scores.
            Assert.True(Stand.Pump(() => ServerStatus() == (int)GamePartyStatus.Scoring));
            Assert.True(Party.ConfirmFinish(new[] { new GamePartyScore { Score = 12, Place = 1, Seat = SeatColor.Blue } }));
            Assert.True(AwaitStatus(GamePartyStatus.Finished));
            // The score of 12 sent for the blue seat must be the first entry of the server's
            // Scores list.
            Assert.Equal(12, (int)Stand.Server.Table(100)["Scores"][0]["Score"]);

            // Starting the game again after Finished brings the party back to Playing, which the
            // following finish step needs.
            Assert.True(Model.CurrentGame.Start());
            Assert.True(AwaitStatus(GamePartyStatus.Playing));

            // A finish that fails leaves a status it never changed as it was.
            Model.Setup.FinishMode = GameFinishMode.None;
            // While signed out and with FinishMode None, Finish still gets an answer, yet the
            // party status must stay Playing.
            Stand.SignedOut(() => Assert.True(Stand.Answered(() => Party.Finish())));
            Assert.Equal(GamePartyStatus.Playing, Party.Status);

            // A reply that finds no party sets one up.
            Model.CurrentGame.InitializeParty(null, GamePartyStatus.Unknown, System.DateTime.UtcNow, null);
            // The party was just set to Unknown with null arguments, and running the confirm
            // action for table 100 must still end at Finished.
            new ConfirmFinishGamePartyAction(Model, 100).Execute();
            Assert.True(AwaitStatus(GamePartyStatus.Finished));
        }

        [Fact]
        public void ResetRunsOnTheServerAndReloads()
        {
            Stand.LoadTable();
            Assert.True(Party.Reset());
            // The reset reaches the server as a POST on the current party of table 100, and the
            // reloaded party comes back Awaiting.
            Assert.True(Stand.Received("POST tables/100/party/current/reset"));
            Assert.True(AwaitStatus(GamePartyStatus.Awaiting));
        }

        [Fact]
        public void TheMenuRunsThePartyActions()
        {
            Stand.LoadTable();
            var actions = Model.CurrentPlayer.GetMainActions();
            // Assert.Equal compares sequences in order, so once the seat, settings and exit
            // entries are filtered out, the menu must list pause, finish, reset and abandon in
            // exactly that order.
            Assert.Equal(new[] { ActionType.PauseGame, ActionType.FinishGame, ActionType.ResetGame, ActionType.AbandonGame },
                actions.Select(a => a.Type).Where(t => t != ActionType.LeaveSeat && t != ActionType.ShowSettingsDialog && t != ActionType.Exit));

            actions.First(a => a.Type == ActionType.PauseGame).Execute();
            Assert.True(AwaitStatus(GamePartyStatus.Frozen));
            // The menu is fetched again after the pause because its entries follow the party
            // status, and a frozen party offers ResumeGame.
            Model.CurrentPlayer.GetMainActions().First(a => a.Type == ActionType.ResumeGame).Execute();
            Assert.True(AwaitStatus(GamePartyStatus.Playing));

            using (var recorder = new Recorder())
            {
                Model.CurrentPlayer.GetMainActions().First(a => a.Type == ActionType.AbandonGame).Execute();
                Assert.True(recorder.Await(Events.AbandonGame));
            }
            Assert.True(Stand.Received("POST tables/100/abandon"));

            // A player who is not the master only announces the restart.
            Model.CurrentPlayer.IsMaster = false;
            using (var recorder = new Recorder())
            {
                new RestartGamePartyAction(Model, 100).Execute();
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.GameChanged).Length > 0));
                // Parameters[1] of the GameChanged notice must be a DateTime.
                Assert.IsType<System.DateTime>(recorder.Notices(SystemNotificationCode.GameChanged)[0].Parameters[1]);
            }

            // After the demo of table 100 is loaded, the menu has a RestartGame entry, and running
            // it must raise ModelLoaded.
            Stand.Load(() => Model.LoadDemo(100));
            var restart = Model.CurrentPlayer.GetMainActions().First(a => a.Type == ActionType.RestartGame);
            using (var recorder = new Recorder())
            {
                restart.Execute();
                Assert.True(recorder.Await(Events.ModelLoaded));
            }
        }

        [Fact]
        public void ScoresReachThePeers()
        {
            Stand.LoadTable();
            var peer = Stand.Peer();
            Party.Scores = new[] { new GamePartyScore { Score = 30, Place = 1, Seat = SeatColor.Blue } };
            Party.SyncScores();
            var sent = Stand.Sent(NotificationCode.PlayersScoreChanged);
            // The local scores are cleared to null, so only the delivered PlayersScoreChanged
            // payload can bring the 30 back; Single also requires exactly one score entry.
            Party.Scores = null;
            using (var recorder = new Recorder())
            {
                Stand.Deliver(NotificationCode.PlayersScoreChanged, peer, sent);
                Assert.True(recorder.Await(Events.PlayersScoreChanged));
            }
            Assert.Equal(30, Party.Scores.Single().Score);
        }
    }
}
