/*
 * Exercises seats, hands, cameras, text statuses, the master and host roles, seat leaving and
 * friends through the client model. Each test checks the outcome on the model, in notices or
 * events a Recorder caught, in requests the stand received, or in the server's JSON record of
 * table 100. Most tests start from Stand.LoadTable; the seat editor and camera tests load setup 10
 * instead. Server fields are read as Newtonsoft JTokens, so the null checks compare token types.
 */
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
    /// Seats, players, cameras, statuses, the host and friends.
    /// </summary>
    public class PlayerTests : StandTest
    {
        [Fact]
        public void JoiningASeatMovesThePlayer()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                // Joining the second seat moves the current player out of seat 0 and must raise
                // PlayerTookSeat.
                Assert.True(Model.Seats[1].Join());
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.PlayerTookSeat).Length > 0));
            }
            Assert.Equal(Model.CurrentPlayer.Id, Model.Seats[1].PlayerId);
            Assert.Null(Model.Seats[0].PlayerId);
            // The server's seat at index 1 must hold player id 1, the same value as
            // Model.CurrentPlayer.Id checked above.
            Assert.Equal(1, (int)Stand.Server.Table(100)["Seats"][1]["PlayerId"]);
        }

        [Fact]
        public void SeatColoursAndSeatsInTheEditorAndAtTheTable()
        {
            Stand.Load(() => Model.LoadSetup(10));
            // In the setup editor a new seat makes three and takes Yellow; after seat 0 turns Red,
            // the colours are checked in seat order.
            new AddSeatAction(Model.Seats[0]).Execute();
            Assert.Equal(3, Model.Seats.Count);
            Assert.Equal(SeatColor.Yellow, Model.Seats[2].Color);
            Assert.True(Model.Seats[0].SetColor(SeatColor.Red));
            Assert.Equal(new[] { SeatColor.Red, SeatColor.Blue, SeatColor.Yellow }, Model.Seats.Select(s => s.Color));
            new RemoveSeatAction(Model.Seats[2]).Execute();
            Assert.Equal(2, Model.Seats.Count);
            // A table keeps at least two seats.
            new RemoveSeatAction(Model.Seats[1]).Execute();
            // The second removal leaves the count at two.
            Assert.Equal(2, Model.Seats.Count);

            Stand.LoadTable();
            // At the table a colour change is confirmed first on the model through Pump, then in
            // the server's seat record.
            Assert.True(Model.Seats[0].SetColor(SeatColor.Green));
            Assert.True(Stand.Pump(() => Model.Seats[0].Color == SeatColor.Green));
            Assert.Equal((int)SeatColor.Green, (int)Stand.Server.Table(100)["Seats"][0]["Color"]);
        }

        [Fact]
        public void TheHandTakesAndGivesBackElements()
        {
            Stand.LoadTable();
            var seat = Model.Seats[0];
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                Assert.True(seat.AddElements(card));
                Assert.True(recorder.Await(Events.SeatHandUpdated));
            }
            // State.Seat counts from 1, while Model.Seats is indexed from 0: seat 0 gives Seat 1,
            // and seat 1 gives Seat 2.
            Assert.Equal(1, card.State.Seat);
            Assert.Contains(card, seat.Elements);
            // The (int?) cast lets the check run while the server's Seat property is still null.
            Assert.True(Stand.Pump(() => (int?)Stand.Server.Table(100)["Elements"][0]["Properties"]["Seat"] == 1));

            Assert.True(seat.TransferToSeat(Model.Seats[1], card));
            Assert.True(Stand.Pump(() => card.State.Seat == 2));
            Assert.Contains(card, Model.Seats[1].Elements);

            // Only the elements of the seat itself can be transferred from it.
            Assert.False(seat.TransferToTable(card));
            Assert.True(Model.Seats[1].TransferToTable(card));
            Assert.True(Stand.Pump(() => card.State.Seat == null));
            Assert.Empty(Model.Seats[1].Elements);

            Assert.True(seat.AddElements(Stand.Element(2)));
            Assert.True(seat.StartTransferToTable(Stand.Element(2)));

            // An element named twice goes into the hand once.
            Assert.True(seat.AddElements(Stand.Element(4), Stand.Element(4)));
            // Single fails unless element 4 appears exactly once.
            Assert.Single(seat.Elements, e => e.Id == 4);
            Model.HiddenAreaTransferElements(new[] { Stand.Element(3) });
        }

        [Fact]
        public void CamerasOfSeatsAndTheTable()
        {
            Stand.Load(() => Model.LoadSetup(10));
            var seat = Model.Seats[0];
            using (var recorder = new Recorder())
            {
                // Saving the seat's default camera must raise CameraSaved, store the new position
                // on the seat and post to the seat's camera save path.
                seat.UpdateCameraSettings(new Vector3(0, 70, -10), 30, 1, 0);
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.CameraSaved).Length > 0));
            }
            Assert.Equal(70f, seat.DefaultCamera.Position.Y);
            Assert.True(Stand.Received("POST setups/11/seat/1/camera/save"));

            // The last camera and the zero camera are kept on the model, with no server check.
            seat.SaveLastCameraPreset(new Vector3(1, 2, 3), 10, 1, 0);
            Assert.Equal(2f, seat.LastCamera.Position.Y);
            Model.ZeroCamera = new CameraSettings(new Vector3(0, 9, 0), 45, 1, 0);
            Assert.Equal(9f, Model.ZeroCamera.Position.Y);
        }

        [Fact]
        public void TextStatusIsSetAndSaved()
        {
            Stand.LoadTable();
            var seat = Model.Seats[0];
            using (var recorder = new Recorder())
            {
                seat.UserTextStatus.SetCustom("Back soon");
                Assert.True(recorder.Await(Events.TextStatusSet));
            }
            Assert.Equal("Back soon", seat.UserTextStatus.Current.Text);
            // After SetCustom, Pump waits for the text to appear in the server's CurrentTextStatus
            // field.
            Assert.True(Stand.Pump(() => Stand.Server.Table(100)["Seats"][0]["CurrentTextStatus"].ToString().Contains("Back soon")));

            // An away status replaces the custom one with a System type, and SetLastStatus then
            // brings back the custom text.
            seat.UserTextStatus.SetAfkStatus();
            Assert.Equal(TextStatusType.System, seat.UserTextStatus.Current.Type);
            seat.UserTextStatus.SetLastStatus();
            Assert.Equal("Back soon", seat.UserTextStatus.Current.Text);
        }

        [Fact]
        public void MasterAndSynchronisation()
        {
            Stand.LoadTable();
            // On a freshly loaded table the current player is both the master and the scoring
            // master.
            Assert.True(Model.CurrentPlayer.IsMaster);
            Assert.Equal(Model.CurrentPlayer.Id, Model.GetScoringMasterId());
            using (var recorder = new Recorder())
            {
                var peer = Stand.Peer();
                Assert.True(recorder.Await(Events.PlayerJoined));
                Assert.True(peer.IsOnline);

                // Element 1 is moved in place so Synchronize has changed state to send; Stand.Sent
                // must find a TableSynced payload.
                Stand.Element(1).State.Position = new Vector3(6, 0, 6);
                Model.Synchronize();
                Assert.NotNull(Stand.Sent(NotificationCode.TableSynced));

                Model.LeavePlayer(2);
                Assert.True(recorder.Await(Events.PlayerLeft));
            }
            // After the peer has left, initialising the master client leaves the current player as
            // master.
            Model.InitializeMasterClient();
            Assert.True(Model.CurrentPlayer.IsMaster);
            Model.ClearScoringMaster();
        }

        [Fact]
        public void LeavingFreesTheSeatOnTheServer()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Model.CurrentPlayer.Leave();
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.PlayerLeftSeat).Length > 0));
                // Parameters[2] of PlayerLeftSeat must be a DateTime.
                Assert.IsType<System.DateTime>(recorder.Notices(SystemNotificationCode.PlayerLeftSeat)[0].Parameters[2]);
            }
            Assert.Null(Model.Seats[0].PlayerId);
            Assert.Null(Model.CurrentPlayer.Seat);
            // The Type check needs the PlayerId property to exist with a JSON null; a missing
            // property would give a null token and throw here.
            Assert.Equal(JTokenType.Null, Stand.Server.Table(100)["Seats"][0]["PlayerId"].Type);

            // The host frees another player's seat from the seat menu.
            Stand.LoadTable();
            Stand.SeatedPeer();
            using (var recorder = new Recorder())
            {
                // The seat menu for the peer's seat offers LeaveSeat to the current player, and
                // running it raises PlayerKicked with a DateTime at Parameters[1].
                Model.CurrentPlayer.GetSeatActions(Model.Seats[1]).First(a => a.Type == ActionType.LeaveSeat).Execute();
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.PlayerKicked).Length > 0));
                Assert.IsType<System.DateTime>(recorder.Notices(SystemNotificationCode.PlayerKicked)[0].Parameters[1]);
            }
            Assert.Null(Model.Seats[1].PlayerId);
        }

        [Fact]
        public void CameraPresetsAreSavedAndCleared()
        {
            Stand.LoadTable();
            var player = Model.CurrentPlayer;
            using (var recorder = new Recorder())
            {
                player.SaveCameraPreset(1, new Vector3(1, 2, 3), 30, 2, 90);
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.PlayerCameraSaved).Length > 0));
            }
            // Saving preset slot 1 leaves an object at index 1 of the server's Cameras list.
            Assert.Equal(JTokenType.Object, Stand.Server.Table(100)["Seats"][0]["Cameras"][1].Type);

            // Removing slot 0 clears it to null without shifting, so slot 1 keeps its Y of 2, and
            // the server's slot 0 becomes a JSON null.
            player.RemoveCameraPreset(0);
            Assert.Null(player.CameraPresets[0]);
            Assert.Equal(2f, player.CameraPresets[1].Position.Y);
            Assert.True(Stand.Pump(() => Stand.Server.Table(100)["Seats"][0]["Cameras"][0].Type == JTokenType.Null));

            // An index outside the presets is dropped.
            var count = player.CameraPresets.Length;
            // Removing at index count, one past the end, neither throws nor changes the length.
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
            // The SetAfkStatus payload carries the status value itself under
            // ParameterCodes.AfkStatus.
            Assert.Equal(AfkStatus.Away, Stand.Sent(NotificationCode.SetAfkStatus)[ParameterCodes.AfkStatus]);
        }

        [Fact]
        public void PromotingAPlayerMakesThemTheHost()
        {
            Stand.LoadTable();
            var peer = Stand.SeatedPeer();
            using (var recorder = new Recorder())
            {
                peer.PromoteToHost();
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.HostTransfered).Length > 0));
                // Parameters[0] of HostTransfered is the new host.
                Assert.Same(peer, recorder.Notices(SystemNotificationCode.HostTransfered)[0].Parameters[0]);
            }
            // The host id is checked as a long on the model and as an int in the server record,
            // and the host flag moves from the current player to the peer.
            Assert.Equal(2L, Model.HostUserId);
            Assert.Equal("Pavel Player", Model.HostUserName);
            Assert.True(peer.Host);
            Assert.False(Model.CurrentPlayer.Host);
            Assert.Equal(2, (int)Stand.Server.Table(100)["HostUserId"]);
        }

        [Fact]
        public void FriendsAreAddedAndRemoved()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                // Friend actions are built for player id 2; the remove action keeps the requested
                // type and posts to the friends remove path for that id.
                Model.CurrentPlayer.GetFriendAction(ActionType.AddFriend, 2).Execute();
                Assert.True(recorder.Await(Events.FriendAdded));
            }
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
