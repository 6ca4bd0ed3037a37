/*
 * Checks that notifications sent by local actions rebuild the same table state when they are
 * replayed, as from a seated peer, into a freshly loaded table. Each step is wrapped in Sent,
 * which waits until CapturingConnection records the expected notification code. DeliverToAPeer
 * then takes everything recorded since a saved count, reloads the table and hands each payload to
 * the peer's handlers. Snapshot flattens the visible table into a dictionary with string keys, so
 * the sender's and the receiver's views can be compared entry by entry. Hand-built Hashtable
 * payloads test single handlers, such as selection merging, control release and host transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Each notification a local action sends, handed to a peer's handlers, leaves the peer's
    /// table as the sender's.
    /// </summary>
    public class PeerTests : StandTest
    {
        /// <summary>
        /// What a peer sees of the table: every element's state, the containers' contents, the hands
        /// and the turn.
        /// </summary>
        private static Dictionary<string, string> Snapshot(int sender)
        {
            // Keys name a kind and an id, such as "element 3" or "seat 1", so the two snapshots
            // share keys as long as both tables hold the same elements and seats.
            var seen = new Dictionary<string, string>();
            foreach (var e in Model.Elements)
            {
                var s = e.State;
                // A peer leaves an element put into a container where it was: it is not seen there.
                seen["element " + e.Id] = string.Join(" ", s.DeckId.HasValue ? "" : s.Position.X + " " + s.Position.Y + " " + s.Position.Z, s.Rotation.X, s.Rotation.Y, s.Rotation.Z,
                    "face " + s.BottomFace, "locked " + s.Locked, "visible " + s.IsVisible, "deck " + s.DeckId, "seat " + s.Seat, "physics " + s.SimulatePhysics,
                    "selected " + e.SelectedBy, "controlled " + e.ControlledBy);
                // Decks, other containers and counters add a second entry for their contents or
                // value; Deck and ContainerBase are tested separately, so an element matching both
                // gets both entries.
                if (e is Deck) seen["deck " + e.Id] = string.Join(",", ((Deck)e).DeckState.Elements);
                if (e is ContainerBase) seen["bag " + e.Id] = string.Join(",", ((ContainerBase)e).ContainerState.Elements);
                if (e is Counter) seen["counter " + e.Id] = ((Counter)e).CounterState.CounterValue.ToString();
            }
            foreach (var seat in Model.Seats)
                seen["seat " + seat.PositionNo] = string.Join(" ", seat.Color, "hand " + string.Join(",", seat.Elements.Select(e => e.Id).OrderBy(i => i)));
            seen["turn"] = Model.TurnControl.State.CurrentPlayerColor.ToString();
            seen["party"] = Model.CurrentGame.CurrentParty.Status.ToString();
            // First throws if no player has the sender's id; the cursor entry keeps only X and Z,
            // so a difference in height is not seen.
            var cursor = Model.Players.First(p => p.Id == sender).Cursor;
            seen["cursor"] = cursor == null ? "" : cursor.Position.X + " " + cursor.Position.Z;
            return seen;
        }

        /// <summary>
        /// Runs a local action and waits until it sent its notification.
        /// </summary>
        private static void Sent(NotificationCode code, Action step)
        {
            // The count is taken before the step, so only notifications sent from then on are
            // searched; the 10000 timeout and the message name a code that never appeared.
            var count = CapturingConnection.Count;
            step();
            Assert.True(Stand.Pump(() => CapturingConnection.Since(count).Any(s => s.Key == (byte)code), 10000), code + " was not sent");
        }

        /// <summary>
        /// Hands everything sent since the count to a peer's freshly loaded table, as from the other player.
        /// </summary>
        private static Dictionary<string, string> DeliverToAPeer(int count, params string[] events)
        {
            // The payloads are read before the table is reloaded, so what the sender produced is
            // kept while the peer side starts fresh.
            var sent = CapturingConnection.Since(count);
            Stand.LoadTable();
            var peer = Stand.SeatedPeer();
            using (var recorder = new Recorder())
            {
                foreach (var payload in sent)
                    Stand.Deliver((NotificationCode)payload.Key, peer, payload.Value);
                // A condition that never holds makes Pump run until its 500 timeout, which gives
                // the delivered notifications time to be handled before the events are checked;
                // its false result is not asserted.
                Stand.Pump(() => false, 500);
                foreach (var name in events)
                    Assert.True(recorder.Of(name).Length > 0, name + " did not come");
            }
            // The snapshot uses the peer's id because on this table the notifications came from
            // the peer, so the peer's cursor is the one that moved.
            return Snapshot(peer.Id);
        }

        [Fact]
        public void PeersApplyWhatTheSenderWrote()
        {
            Stand.LoadTable();
            var deck = (Deck)Stand.Element(7);
            var bag = (Bag)Stand.Element(10);
            Stand.SeatedPeer();
            // The count is taken after the seated peer is set up, so the peer's own setup traffic
            // is not replayed.
            var count = CapturingConnection.Count;

            Sent(NotificationCode.ElementsSelected, () => Model.SelectElements(new[] { Stand.Element(12) }));
            Sent(NotificationCode.ElementsControlChange, () => Model.TakeControl(Stand.Element(13)));
            Sent(NotificationCode.CursorMoved, () => Model.CurrentPlayer.Cursor.Move(new Vector3(7, 0, 8), new Vector3()));
            Sent(NotificationCode.ElementAnimationStateChange, () => Stand.Element(12).SetAnimationState(ElementAnimationState.Hover));
            Sent(NotificationCode.NetworkSoundsPlayed, () => Model.PlayNetworkSounds("bell", new[] { Stand.Element(12) }));
            Sent(NotificationCode.ChatMessageRecieved, () => Model.CurrentPlayer.SendChatMessage("Hello"));
            Sent(NotificationCode.TextStatusSet, () => Model.Seats[0].UserTextStatus.SetCustom("Thinking"));
            // Select must succeed on element 1 before the bulk move and the single move are sent.
            Assert.True(Stand.Element(1).Select());
            Sent(NotificationCode.ElementsMoved, () => Model.MoveElements(new[] { Stand.Element(1) }, new[] { 0.1f }));
            Sent(NotificationCode.ElementMoved, () => Stand.Element(1).Move(new Vector3(1, 1, 1)));
            Sent(NotificationCode.ElementPositionSynced, () => Stand.Element(1).SyncPosition(new Vector3(3, 0, 3), new Vector3(0, 90, 0)));
            Sent(NotificationCode.ElementDropped, () => Stand.Element(2).Drop(new Vector3(2, 0, 2), new Vector3(0, 45, 0)));
            Sent(NotificationCode.ElementsDropped, () => Model.DropElements(new[] { Stand.Element(3) }, new[] { new Vector3(4, 0, 4) }, new[] { new Vector3() }));
            Sent(NotificationCode.ElementsSynced, () => Model.SyncElements(new[] { Stand.Element(3) }, new[] { new Vector3(5, 0, 5) }, new[] { new Vector3() }));
            Sent(NotificationCode.ElementFlipped, () => Stand.Element(2).Flip(1));
            Sent(NotificationCode.ElementsFlipped, () => Model.FlipElements(new[] { Stand.Element(3) }));
            Sent(NotificationCode.ElementLockChanged, () => Stand.Element(4).Lock());
            Sent(NotificationCode.ElementVisibilityChanged, () => Stand.Element(4).Hide());
            Sent(NotificationCode.DiceLaunched, () => ((Dice)Stand.Element(11)).Launch(3));
            Sent(NotificationCode.ElementsSimulationChange, () => Model.SimulatePhysics(Stand.Element(11)));
            Sent(NotificationCode.DeckPush, () => deck.Push(Stand.Element(2)));
            Sent(NotificationCode.DeckPop, () => deck.Pop());
            Sent(NotificationCode.DeckShuffled, () => deck.Shuffle());
            Sent(NotificationCode.ContainerPush, () => bag.Push(Stand.Element(3)));
            Sent(NotificationCode.ContainerPop, () => bag.PopN(1));
            // Element 1 goes into seat 0's hand and then to seat 1; next, elements 3 and 4 go to
            // seat 0, from where 3 goes back to the table and 4 is only started on its way.
            Sent(NotificationCode.ElementsAddToSeat, () => Model.Seats[0].AddElements(Stand.Element(1)));
            Sent(NotificationCode.ElementsTransferedToSeat, () => Model.Seats[0].TransferToSeat(Model.Seats[1], Stand.Element(1)));
            Sent(NotificationCode.ElementsAddToSeat, () => Model.Seats[0].AddElements(Stand.Element(3), Stand.Element(4)));
            Sent(NotificationCode.ElementsTransferedToTable, () => Model.Seats[0].TransferToTable(Stand.Element(3)));
            Sent(NotificationCode.ElementsStartTransferedToTable, () => Model.Seats[0].StartTransferToTable(Stand.Element(4)));
            Sent(NotificationCode.HiddenAreaElementsTransfer, () => Model.HiddenAreaTransferElements(new[] { Stand.Element(9) }));
            Sent(NotificationCode.ElementRemoved, () => Stand.Element(7).Remove());
            Sent(NotificationCode.TurnPassed, () => Model.TurnControl.PassTurnTo(SeatColor.Red));
            Sent(NotificationCode.GameStatusChanged, () => Model.CurrentGame.CurrentParty.Pause());

            // The expected view is the sender's own table after all steps, read with the current
            // player's id so that its own cursor is compared.
            var expected = Snapshot(Model.CurrentPlayer.Id);
            // Besides matching the snapshot, each of these events must be raised at least once
            // while the peer handles the payloads.
            var got = DeliverToAPeer(count, Events.CursorMoved, Events.ElementAnimationStateChanged, Events.NetworkSoundsPlayed, Events.ChatMessageRecieved, Events.GameStatusChanged);
            // Both sides list only the keys whose values differ, one with the sender's value and
            // one with the peer's, so a pass means every expected entry matched, and a failure
            // shows both values for each key; a key the peer lacks makes the dictionary indexer
            // throw.
            Assert.Equal(expected.Where(p => got[p.Key] != p.Value).Select(p => p.Key + ": " + p.Value), expected.Where(p => got[p.Key] != p.Value).Select(p => p.Key + ": " + got[p.Key]));
            // A text status lands on the sender's seat.
            Assert.Equal("Thinking", Model.Seats[1].UserTextStatus.Current.Text);

            // A player leaving their seat frees it on the peer's table.
            count = CapturingConnection.Count;
            Sent(NotificationCode.SeatLeft, () => Model.CurrentPlayer.Leave());
            // The seat is checked as free on the sending table, then checked again after delivery
            // on the reloaded table.
            Assert.Null(Model.Seats[0].PlayerId);
            DeliverToAPeer(count);
            Assert.Null(Model.Seats[0].PlayerId);
            Assert.Null(Model.CurrentPlayer.Seat);
            // Reloading restores the seating for the sync section below.
            Stand.LoadTable();

            // The master's whole-table sync puts a peer's table right.
            Stand.Element(1).State.Position = new Vector3(-1, 0, -1);
            Stand.Element(11).State.BottomFace = 5;
            count = CapturingConnection.Count;
            Sent(NotificationCode.TableSynced, () => Model.Synchronize());
            expected = Snapshot(Model.CurrentPlayer.Id);
            got = DeliverToAPeer(count);
            // Only the two elements changed in place are compared.
            Assert.Equal(expected["element 1"], got["element 1"]);
            Assert.Equal(expected["element 11"], got["element 11"]);
        }

        [Fact]
        public void PeersKeepSeatsSelectionsControlDropsAndTheHost()
        {
            Stand.LoadTable();
            var peer = Stand.SeatedPeer();
            // The seated peer takes the second seat, which the peer-side checks in this class rely
            // on.
            Assert.Same(Model.Seats[1], peer.Seat);

            // A selection that holds an element the sender had selected already selects the others too.
            Stand.Deliver(NotificationCode.ElementsSelected, peer, new Hashtable { [ParameterCodes.ElementId] = new[] { 1 }, [ParameterCodes.PlayerId] = new[] { 2 } });
            // The ElementId and PlayerId arrays pair up by position: the first delivery has player
            // 2 select element 1, then a selection of 2 and 1 arrives that includes the already
            // selected element 1.
            Stand.Deliver(NotificationCode.ElementsSelected, peer, new Hashtable { [ParameterCodes.ElementId] = new[] { 2, 1 }, [ParameterCodes.PlayerId] = new[] { 2, 2 } });
            Assert.Equal(2, Stand.Element(2).SelectedBy);

            // What a leaving player controlled is free again, and the others hear it.
            Stand.Deliver(NotificationCode.ElementsControlChange, peer, new Hashtable { [NotificationParams.ElementsIdList] = new[] { 4 }, [NotificationParams.ControllerId] = 2 });
            Assert.Equal(2, Stand.Element(4).ControlledBy);
            var count = CapturingConnection.Count;
            // When player 2 leaves, its control over element 4 is cleared, and exactly one
            // ElementsControlChange must be sent, listing just element 4; Single throws on none or
            // on several.
            Model.LeavePlayer(2);
            Assert.Null(Stand.Element(4).ControlledBy);
            Assert.Equal(new[] { 4 }, CapturingConnection.Since(count).Single(s => s.Key == (byte)NotificationCode.ElementsControlChange).Value[NotificationParams.ElementsIdList]);

            // A drop after a control claim reaches the peers with its player.
            Stand.LoadTable();
            Stand.SeatedPeer();
            count = CapturingConnection.Count;
            // Control over elements 2 and 3 is claimed before the drops and released after them,
            // so the peer sees drops made by a controlling player, and the StartsWith checks read
            // the drop positions.
            Sent(NotificationCode.ElementsControlChange, () => Model.TakeControl(Stand.Element(2), Stand.Element(3)));
            Sent(NotificationCode.ElementDropped, () => Stand.Element(2).Drop(new Vector3(2, 0, 2), new Vector3()));
            Sent(NotificationCode.ElementsDropped, () => Model.DropElements(new[] { Stand.Element(3) }, new[] { new Vector3(4, 0, 4) }, new[] { new Vector3() }));
            Sent(NotificationCode.ElementsControlChange, () => Model.RemoveControl(Stand.Element(2), Stand.Element(3)));
            var got = DeliverToAPeer(count);
            Assert.StartsWith("2 0 2 ", got["element 2"]);
            Assert.StartsWith("4 0 4 ", got["element 3"]);

            // The peers hear from whom the host role went.
            Stand.LoadTable();
            // The host notification is captured on one table, then delivered on a freshly loaded
            // one from a newly seated peer.
            Sent(NotificationCode.PlayerPromoteToHost, () => Stand.SeatedPeer().PromoteToHost());
            var payload = Stand.Sent(NotificationCode.PlayerPromoteToHost);
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Stand.Deliver(NotificationCode.PlayerPromoteToHost, Stand.SeatedPeer(), payload);
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.HostTransfered).Length > 0));
                // Parameters[1] of HostTransfered is the player the role went from, here the
                // receiving table's current player; PlayerTests checks Parameters[0] as the new
                // host.
                Assert.Same(Model.CurrentPlayer, recorder.Notices(SystemNotificationCode.HostTransfered)[0].Parameters[1]);
            }
        }

        [Fact]
        public void PeersFollowThePartyTheHostAndTheSettings()
        {
            Stand.LoadTable();
            var peer = Stand.SeatedPeer();
            var count = CapturingConnection.Count;
            Sent(NotificationCode.SetAfkStatus, () => Model.CurrentPlayer.SetAfk(AfkStatus.Away));
            Sent(NotificationCode.PlayerEnterGame, () => new Actions.GameEnterAction(Model).Execute());
            Sent(NotificationCode.ElementAdded, () => Model.AddElement(1005, new Vector3(9, 0, 9), new Vector3()));
            Sent(NotificationCode.ElementDragRelease, () => { Stand.Element(1).Select(); Stand.Element(1).DragRelease(); });
            Sent(NotificationCode.AbandonGame, () => new Actions.AbandonGamePartyAction(Model, 100).Execute());
            Sent(NotificationCode.PlayerPromoteToHost, () => peer.PromoteToHost());
            // Each of these four events must be raised on the peer side; the checks that follow
            // read player 2's away status, the added element found by its type and X, and the host
            // id.
            DeliverToAPeer(count, Events.PlayerEnteredGame, Events.ElementDragRelease, Events.NotifyAbandonGame, Events.AfkStatusSet);
            Assert.Equal(AfkStatus.Away, Model.Players.First(p => p.Id == 2).AfkStatus);
            Assert.Contains(Model.Elements, e => e.GetElementType() == Services.Model.GameElements.GameElementType.Dice && e.State.Position.X == 9);
            // The host id is compared as a long.
            Assert.Equal(2L, Model.HostUserId);

            // Table settings come from the host's client, and a reset makes the peer reload.
            Stand.LoadTable();
            // This peer is not seated; its table settings arrive as a JSON string inside the
            // payload.
            peer = Stand.Peer();
            using (var recorder = new Recorder())
            {
                Stand.Deliver(NotificationCode.TableSettingsSet, peer, new Hashtable { [ParameterCode.TableSettings] = "{\"AllowManageTurnbased\":true}" });
                Assert.True(recorder.Await(Events.TableSettingsSet));
                Assert.True(Model.Setup.TableSettings.AllowManageTurnbased);

                // The count is taken inside the recorder block, so the ResetGame notification sent
                // by the local reset can be replayed below.
                count = CapturingConnection.Count;
                Sent(NotificationCode.ResetGame, () => Model.CurrentGame.CurrentParty.Reset());
                Assert.True(recorder.Await(Events.ModelLoaded));
            }
            using (var recorder = new Recorder())
            {
                // Last picks the latest ResetGame since the count; delivering it, as from the
                // peer, to the same model must reload the model again.
                Stand.Deliver(NotificationCode.ResetGame, peer, CapturingConnection.Since(count).Last(s => s.Key == (byte)NotificationCode.ResetGame).Value);
                Assert.True(recorder.Await(Events.ModelLoaded));
            }
        }
    }
}
