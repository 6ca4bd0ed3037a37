using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Jobs 27 to 33 and 38: seats, players, cameras, statuses, the host and friends.
    /// </summary>
    public class PlayerTests : StandTest
    {
        private static SystemNotificationData[] Notifications(Recorder recorder, SystemNotificationCode code)
        {
            return recorder.Of(Events.SystemNotificationRaised).Select(e => (SystemNotificationData)e.Value).Where(n => n.Code == code).ToArray();
        }

        /// <summary>
        /// The other player takes the free seat, as their client announces it.
        /// </summary>
        private static Player SeatedPeer()
        {
            var peer = Stand.Peer();
            // JoinSeatNotification's keys: the seat position and the player.
            Stand.Deliver(NotificationCode.SeatJoined, peer, new Hashtable { [(byte)10] = 2, [(byte)20] = 2 });
            peer.SetSeat(Model.Seats[1]);
            return peer;
        }

        [Fact]
        public void LeavingFreesTheSeatOnTheServer()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Model.CurrentPlayer.Leave();
                Assert.True(Stand.Pump(() => Notifications(recorder, SystemNotificationCode.PlayerLeftSeat).Length > 0));
            }
            Assert.Null(Model.Seats[0].PlayerId);
            Assert.Null(Model.CurrentPlayer.Seat);
            Assert.Equal(JTokenType.Null, Stand.Server.Table(100)["Seats"][0]["PlayerId"].Type);
        }

        [Fact]
        public void CameraPresetsAreSavedAndCleared()
        {
            Stand.LoadTable();
            var player = Model.CurrentPlayer;
            player.SaveCameraPreset(1, new Vector3(1, 2, 3), 30, 2, 90);
            Assert.True(Stand.Pump(() => Stand.Server.Table(100)["Seats"][0]["Cameras"][1].Type == JTokenType.Object));

            player.RemoveCameraPreset(0);
            Assert.Null(player.CameraPresets[0]);
            Assert.Equal(2f, player.CameraPresets[1].Position.Y);
            Assert.True(Stand.Pump(() => Stand.Server.Table(100)["Seats"][0]["Cameras"][0].Type == JTokenType.Null));

            // An index outside the presets is dropped.
            var count = player.CameraPresets.Length;
            player.RemoveCameraPreset(count);
            Assert.Equal(count, player.CameraPresets.Length);
        }

        [Fact]
        public void SetAfkMarksThePlayerAndTellsThePeers()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Model.CurrentPlayer.SetAfk(AfkStatus.Away);
                Assert.True(recorder.Await(Events.AfkStatusSet));
            }
            Assert.Equal(AfkStatus.Away, Model.CurrentPlayer.AfkStatus);
            Assert.Equal(AfkStatus.Away, Stand.Sent(NotificationCode.SetAfkStatus)[ParameterCodes.AfkStatus]);
        }

        [Fact]
        public void PromotingAPlayerMakesThemTheHost()
        {
            Stand.LoadTable();
            var peer = SeatedPeer();
            using (var recorder = new Recorder())
            {
                peer.PromoteToHost();
                Assert.True(Stand.Pump(() => Notifications(recorder, SystemNotificationCode.HostTransfered).Length > 0));
                Assert.Same(peer, Notifications(recorder, SystemNotificationCode.HostTransfered)[0].Parameters[0]);
            }
            Assert.Equal(2L, Model.HostUserId);
            Assert.Equal("Pavel Player", Model.HostUserName);
            Assert.True(peer.Host);
            Assert.False(Model.CurrentPlayer.Host);
            Assert.Equal(2, (int)Stand.Server.Table(100)["HostUserId"]);
        }

        [Fact]
        public void RemovingAFriendIsARemoval()
        {
            Stand.LoadTable();
            var action = Model.CurrentPlayer.GetFriendAction(ActionType.RemoveFriend, 2);
            Assert.Equal(ActionType.RemoveFriend, action.Type);
            using (var recorder = new Recorder())
            {
                action.Execute();
                Assert.True(recorder.Await(Events.FriendRemoved));
            }
            Assert.True(Stand.Received("POST friends/remove/2"));
        }
    }
}
