using System.Linq;
using Ralvitra.Example;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Job 36: turns and steps.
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
                Assert.Contains(recorder.Of(Events.SystemNotificationRaised), e => ((SystemNotificationData)e.Value).Code == SystemNotificationCode.TurnbasedModeChanged);
                Stand.Pump(() => recorder.Of(Events.UpdateTurnbased).Length >= Model.Seats.Count, 1000);
                Assert.Equal(Model.Seats, recorder.Of(Events.UpdateTurnbased).Select(e => e.Value).Distinct());
            }
            Assert.True(Host.Load(() => Model.ReloadCurrentTable()));
            Assert.Equal(1, Model.TurnControl.State.CurrentStepIdx);
        }

        [Fact]
        public void APlayerWhoMayNotSwitchChangesNothing()
        {
            Stand.LoadTable();
            Model.HostUserId = 2;
            Model.TurnControl.SwitchStep(1);
            Assert.False(Stand.Received("POST tables/100/party/current/turnstep", 500));
            Assert.Equal(0, Model.TurnControl.State.CurrentStepIdx);
        }
    }
}
