/*
 * Drives the turn control on table 100: switching steps, passing the turn between the two seated
 * colours, and ignoring a switch by a non-host. Changes are checked on the local state, on
 * UpdateTurnbased events, on system notices, and on what the server stored or received.
 */
using System.Linq;
using Ralvitra.Example;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Turns and steps.
    /// </summary>
    public class TurnTests : StandTest
    {
        [Fact]
        public void TheHostSwitchesTheStep()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Model.TurnControl.SwitchStep(1);
                Assert.True(recorder.Await(Events.UpdateTurnbased));
                Assert.Equal(1, Model.TurnControl.State.CurrentStepIdx);
                Assert.NotEmpty(recorder.Notices(SystemNotificationCode.TurnbasedModeChanged));
                // Waits up to a second for one event per seat, without asserting the result. The
                // next line does the comparing.
                Stand.Pump(() => recorder.Of(Events.UpdateTurnbased).Length >= Model.Seats.Count, 1000);
                // The event values are the seats, each seat once.
                Assert.Equal(Model.Seats, recorder.Of(Events.UpdateTurnbased).Select(e => e.Value).Distinct());
            }
            // The reload does not reset the server, so the step index must come back from what it
            // stored.
            Assert.True(Host.Load(() => Model.ReloadCurrentTable()));
            Assert.Equal(1, Model.TurnControl.State.CurrentStepIdx);
        }

        [Fact]
        public void TheTurnPassesBetweenTheSeatedPlayers()
        {
            Stand.LoadTable();
            // Seats player 2, so two colours hold seats.
            Stand.SeatedPeer();
            var state = Model.TurnControl.State;
            using (var recorder = new Recorder())
            {
                Model.TurnControl.PassTurnTo(SeatColor.Red);
                Assert.True(Stand.Pump(() => state.CurrentPlayerColor == SeatColor.Red));
                Assert.True(recorder.Await(Events.UpdateTurnbased));
            }
            // The server's record of table 100 keeps the colour as a number.
            Assert.Equal((int)SeatColor.Red, (int)Stand.Server.Table(100)["TurnbasedStateInfo"]["CurrentPlayerColor"]);

            Model.TurnControl.EndTurn();
            // After EndTurn the turn goes to Blue, where the local player makes the turn.
            Assert.True(Stand.Pump(() => state.CurrentPlayerColor == SeatColor.Blue));
            Assert.True(Model.TurnControl.IsMakingTurnCurrent);
            Model.TurnControl.Pass();
            Assert.True(Stand.Pump(() => state.CurrentPlayerColor == SeatColor.Red));
            // Pass leaves a system text status on seat 0.
            Assert.Equal(TextStatusType.System, Model.Seats[0].UserTextStatus.Current.Type);

            Model.TurnControl.PassToRandom();
            Assert.True(Stand.Received("POST tables/100/party/current/turn", 1000));
            Assert.Contains(state.CurrentPlayerColor, new[] { SeatColor.Blue, SeatColor.Red });

            // A turn of a colour no seat has is left as it is when the seats change.
            state.CurrentPlayerColor = SeatColor.Green;
            Model.TurnControl.CheckPlayerAction();
            Assert.Equal(SeatColor.Green, state.CurrentPlayerColor);
        }

        [Fact]
        public void APlayerWhoMayNotSwitchChangesNothing()
        {
            Stand.LoadTable();
            // Player 2 becomes host, so the local player may not switch.
            Model.HostUserId = 2;
            Model.TurnControl.SwitchStep(1);
            // Waits only 500 ms, for a request that must not arrive.
            Assert.False(Stand.Received("POST tables/100/party/current/turnstep", 500));
            Assert.Equal(0, Model.TurnControl.State.CurrentStepIdx);
        }
    }
}
