using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Job 42: each notification a local job sends is applied by the receiving peer.
    /// </summary>
    public class PeerTests : StandTest
    {
        [Fact]
        public void PeersApplyWhatTheSenderWrote()
        {
            Stand.LoadTable();
            var peer = Stand.Peer();
            var card = Stand.Element(1);

            Assert.True(card.Select());
            Assert.True(card.SyncPosition(new Vector3(3, 0, 3), new Vector3(0, 90, 0)));
            var synced = Stand.Sent(NotificationCode.ElementPositionSynced);
            card.State.Position = new Vector3();
            using (var recorder = new Recorder())
            {
                Stand.Deliver(NotificationCode.ElementPositionSynced, peer, synced);
                Assert.True(recorder.Await(Events.ElementPositionSynced));
            }
            Assert.Equal(3f, card.State.Position.X);
            Assert.Equal(90f, card.State.Rotation.Y);
        }
    }
}
