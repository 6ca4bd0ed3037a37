/*
 * Covers the actions a player takes on single elements of the game table: selecting, controlling,
 * moving and dropping, physics, flipping and faces, locking, visibility, dice, counters,
 * animation, sounds and the cursor. The last test adds, removes, duplicates and upgrades elements
 * in the setup editor. Each test loads a table through Stand, wraps the action in a Recorder to
 * await the event it raises, then checks the element's local state. Where a change is persisted,
 * AwaitSaved polls the server's copy of table 100 for up to 5000 ms until the named property
 * equals the expected JSON value.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// What a player does to the elements of a game table.
    /// </summary>
    public class ElementTests : StandTest
    {
        /// <summary>
        /// Returns null when the element is not in the saved table; a property missing from a
        /// JObject also reads as null, which lets a caller wait for a value to disappear.
        /// </summary>
        private static JToken Saved(int id, string property)
        {
            var element = Stand.Server.Table(100)["Elements"].FirstOrDefault(e => (int)e["GameSetupElementId"] == id);
            return element == null ? null : element["Properties"][property];
        }

        private static bool AwaitSaved(int id, string property, JToken value)
        {
            // JToken.DeepEquals compares by structure and value; plain values such as 0 or true
            // are converted to JTokens implicitly at the call sites.
            return Stand.Pump(() => JToken.DeepEquals(Saved(id, property), value), 5000);
        }

        [Fact]
        public void SelectAndDeselect()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                // Selecting records the current player's id in SelectedBy, and deselecting clears
                // it.
                Assert.True(card.Select());
                Assert.True(recorder.Await(Events.ElementSelectionChanged));
            }
            Assert.Equal(Model.CurrentPlayer.Id, card.SelectedBy);
            Assert.True(card.Deselect());
            Assert.Null(card.SelectedBy);

            var both = new[] { Stand.Element(2), Stand.Element(3) };
            // SelectElements returns the elements it selected, here both.
            Assert.Equal(2, Model.SelectElements(both).Length);
            Assert.All(both, e => Assert.Equal(Model.CurrentPlayer.Id, e.SelectedBy));
            Model.DeselectElements(both);
            Assert.All(both, e => Assert.Null(e.SelectedBy));
        }

        [Fact]
        public void TakeAndReleaseControl()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                Assert.True(Model.TakeControl(card));
                Assert.True(recorder.Await(Events.ElementControlChanged));
            }
            Assert.Equal(Model.CurrentPlayer.Id, card.ControlledBy);

            // A claim from a player with a higher id loses against the lower one.
            Stand.Deliver(NotificationCode.ElementsControlChange, Stand.Peer(),
                new System.Collections.Hashtable { [NotificationParams.ElementsIdList] = new[] { 1 }, [NotificationParams.ControllerId] = (int?)2 });
            // The claim was delivered as if from Stand.Peer() for controller 2; the current player
            // keeps control, so ControlledBy is unchanged.
            Assert.Equal(Model.CurrentPlayer.Id, card.ControlledBy);
            Assert.True(Model.RemoveControl(card));
            Assert.Null(card.ControlledBy);
        }

        [Fact]
        public void MoveAndDragRelease()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            Assert.True(card.Select());
            using (var recorder = new Recorder())
            {
                Assert.True(card.Move(new Vector3(1, 2, 3)));
                Assert.True(recorder.Await(Events.ElementMoved));
                Assert.True(card.DragRelease());
                Assert.True(recorder.Await(Events.ElementDragRelease));
                // MoveElements takes one float per element; a second ElementMoved event shows it
                // was applied.
                Assert.True(Model.MoveElements(new[] { card }, new[] { 0.1f }));
                Assert.True(Stand.Pump(() => recorder.Of(Events.ElementMoved).Length > 1));
            }
            // Y is still 2 from the Move to (1, 2, 3) after the drag release and MoveElements.
            Assert.Equal(2f, card.State.Position.Y);
        }

        [Fact]
        public void DropPlacesAndSaves()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                // Drop places the card at (4, 0, 4) turned 90 about Y; both the position and the
                // rotation are saved.
                Assert.True(card.Drop(new Vector3(4, 0, 4), new Vector3(0, 90, 0)));
                Assert.True(recorder.Await(Events.ElementDropped));
            }
            Assert.Equal(4f, card.State.Position.X);
            // The saved rotation is an object of three floats, so the expected value is built as a
            // JObject with the same names.
            Assert.True(AwaitSaved(1, "Rotation", JObject.FromObject(new { X = 0f, Y = 90f, Z = 0f })));

            var pair = new[] { Stand.Element(2), Stand.Element(3) };
            using (var recorder = new Recorder())
            {
                // Positions and rotations line up by index with the elements, so element 3 goes to
                // (9, 0, 9).
                Assert.True(Model.DropElements(pair, new[] { new Vector3(8, 0, 8), new Vector3(9, 0, 9) }, new[] { new Vector3(), new Vector3() }));
                Assert.True(recorder.Await(Events.ElementDropped));
                // Each dropped element raises its own ElementDropped, so two are recorded.
                Assert.Equal(2, recorder.Of(Events.ElementDropped).Length);
            }
            Assert.Equal(9f, Stand.Element(3).State.Position.Z);
            Assert.True(AwaitSaved(3, "Position", JObject.FromObject(new { X = 9f, Y = 0f, Z = 9f })));

            // SyncElements returns the elements it updated; element 3 is moved to (2, 0, 2), so
            // its X becomes 2.
            Assert.Equal(pair, Model.SyncElements(pair, new[] { new Vector3(1, 0, 1), new Vector3(2, 0, 2) }, new[] { new Vector3(), new Vector3() }));
            Assert.Equal(2f, Stand.Element(3).State.Position.X);

            // In the editor a drop of several elements is announced as well.
            Stand.Load(() => Model.LoadSetup(10));
            using (var recorder = new Recorder())
            {
                Assert.True(Model.DropElements(new[] { Stand.Element(2), Stand.Element(3) }, new[] { new Vector3(8, 0, 8), new Vector3(9, 0, 9) }, new[] { new Vector3(), new Vector3() }));
                Assert.True(recorder.Await(Events.ElementDropped));
                Assert.Equal(2, recorder.Of(Events.ElementDropped).Length);
            }
        }

        [Fact]
        public void PhysicsIsHandedOverAndStopped()
        {
            Stand.LoadTable();
            var die = Stand.Element(11);
            Assert.True(die.Select());
            using (var recorder = new Recorder())
            {
                Assert.True(Model.SimulatePhysics(die));
                Assert.True(recorder.Await(Events.ElementSimulationChanged));
            }
            Assert.True(die.State.SimulatePhysics);
            die.StopSimulation();
            Assert.False(die.State.SimulatePhysics);

            // An empty entry among the elements is passed over.
            Assert.True(Model.SimulatePhysics(die, null));
            // The null entry is skipped and the die still starts simulating.
            Assert.True(die.State.SimulatePhysics);
            Assert.True(Model.StopPhysics(die, null));
            Assert.False(die.State.SimulatePhysics);
        }

        [Fact]
        public void FlipAndFace()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                // Flip(1) sets BottomFace to 1.
                Assert.True(Stand.Answered(() => card.Flip(1)));
                Assert.True(recorder.Await(Events.ElementFlipped));
                Assert.Equal(1, card.State.BottomFace);
                Assert.True(card.SetFace(0));
                Assert.True(recorder.Await(Events.ElementFaceChanged));
                // The master's echo of one's own request is no second change.
                Stand.Pump(() => false, 500);
                Assert.Single(recorder.Of(Events.ElementFaceChanged));
            }
            Assert.Equal(0, card.State.BottomFace);
            Assert.True(AwaitSaved(1, "BottomFace", 0));

            Model.FlipElements(new[] { Stand.Element(2), Stand.Element(3) });
            // FlipElements without a face argument turns element 3 to face 1.
            Assert.Equal(1, Stand.Element(3).State.BottomFace);

            // A locked card may not be flipped.
            Assert.True(Stand.Element(4).Lock());
            Model.FlipElements(new[] { Stand.Element(4) });
            // Element 4 stays on face 0 because it was locked first.
            Assert.Equal(0, Stand.Element(4).State.BottomFace);

            var area = (HiddenArea)Stand.Element(14);
            // The face is read first so the toggle can be checked as a change, whatever value it
            // starts from.
            var face = area.State.BottomFace;
            Assert.True(area.ToggleShowContent());
            Assert.NotEqual(face, area.State.BottomFace);
        }

        [Fact]
        public void LockAndUnlock()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                Assert.True(card.Lock());
                Assert.True(recorder.Await(Events.ElementLockChanged));
            }
            Assert.True(card.State.Locked);
            Assert.True(AwaitSaved(1, "Locked", true));
            Assert.True(card.Unlock());
            Assert.False(card.State.Locked);

            // SwitchElementsLockState sets the given state on every listed element.
            Model.SwitchElementsLockState(new[] { Stand.Element(2), Stand.Element(3) }, true);
            Assert.True(Stand.Element(3).State.Locked);
        }

        [Fact]
        public void ShowAndHide()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            using (var recorder = new Recorder())
            {
                Assert.True(card.Hide());
                Assert.True(recorder.Await(Events.ElementVisibilityChanged));
            }
            Assert.False(card.IsVisible);
            Assert.True(AwaitSaved(1, "IsVisible", false));
            Assert.True(card.Show());
            Assert.True(card.IsVisible);
            Assert.True(AwaitSaved(1, "IsVisible", true));

            // Hidden for the others only: the server keeps it hidden, this player still sees it.
            Assert.True(card.Hide(true));
            Assert.True(card.IsVisible);
            // The server's copy reads false even though IsVisible stays true for this player.
            Assert.True(AwaitSaved(1, "IsVisible", false));
        }

        [Fact]
        public void LaunchADie()
        {
            Stand.LoadTable();
            var die = (Dice)Stand.Element(11);
            using (var recorder = new Recorder())
            {
                // Launch(4) forces face 4, which is also saved.
                Assert.True(die.Launch(4));
                Assert.True(recorder.Await(Events.DiceLaunched));
            }
            Assert.Equal(4, die.State.BottomFace);
            Assert.True(AwaitSaved(11, "BottomFace", 4));
            Assert.True(die.Launch());
            // Without an argument the face is chosen by the code; the test only requires a value
            // from 0 to 5.
            Assert.InRange(die.State.BottomFace, 0, 5);
        }

        [Fact]
        public void CountersTakeTheirValue()
        {
            Stand.LoadTable();
            var counter = (Counter)Stand.Element(12);
            using (var recorder = new Recorder())
            {
                // SetValue returns nothing, so only the event, the local value and the saved value
                // are checked.
                counter.SetValue(7);
                Assert.True(recorder.Await(Events.CounterValueChanged));
            }
            Assert.Equal(7, counter.CounterState.CounterValue);
            Assert.True(AwaitSaved(12, "CounterValue", 7));

            var season = (PictureCounter)Stand.Element(13);
            season.Slide();
            // The slide's new value arrives asynchronously, so Pump waits for it to read 1.
            Assert.True(Stand.Pump(() => season.CounterState.CounterValue == 1));
            season.SetValue(2);
            // Setting value 2 must make the current slide the one named Autumn.
            Assert.True(Stand.Pump(() => season.CurrentSlide.Name == "Autumn"));
            Assert.True(season.AllowRandomize());
            season.Randomize();
            // Randomize must land within 0 to 2, the values used above.
            Assert.InRange(season.CounterState.CounterValue, 0, 2);

            // A picture counter without slides slides nowhere.
            season.Manifest.PictureCounterInfo.Slides = new SlideInfo[0];
            // Slide runs on a worker task with a 5000 ms limit, so a loop that never ends fails
            // the test instead of hanging it.
            Assert.True(System.Threading.Tasks.Task.Run(() => season.Slide()).Wait(5000));
        }

        [Fact]
        public void AnimationSoundsAndCursor()
        {
            Stand.LoadTable();
            var card = Stand.Element(1);
            var peer = Stand.Peer();
            using (var recorder = new Recorder())
            {
                Assert.True(card.SetAnimationState(ElementAnimationState.Hover));
                Assert.True(recorder.Await(Events.ElementAnimationStateChanged));

                // The sound message captured with Stand.Sent is delivered back as if from the
                // peer, and that delivery raises NetworkSoundsPlayed.
                Model.PlayNetworkSounds("bell", new[] { card });
                Stand.Deliver(NotificationCode.NetworkSoundsPlayed, peer, Stand.Sent(NotificationCode.NetworkSoundsPlayed));
                Assert.True(recorder.Await(Events.NetworkSoundsPlayed));

                Model.CurrentPlayer.Cursor.Move(new Vector3(5, 0, 5), new Vector3());
                Assert.True(recorder.Await(Events.CursorMoved));
            }
            Assert.Equal(5f, Model.CurrentPlayer.Cursor.Position.X);
        }

        [Fact]
        public void AddRemoveAndDuplicateInTheEditor()
        {
            Stand.Load(() => Model.LoadSetup(10));
            using (var recorder = new Recorder())
            {
                // Manifest 1005 is a die, as the preview test also shows; in the editor the new
                // element gets id 5000.
                Model.AddElement(1005, new Vector3(1, 0, 1), new Vector3());
                Assert.True(recorder.Await(Events.ElementAdded));
            }
            Assert.Equal(5000, Model.Elements.Last().Id);
            Assert.Equal(Services.Model.GameElements.GameElementType.Dice, Model.Elements.Last().GetElementType());

            using (var recorder = new Recorder())
            {
                // Duplicate adds an element and raises ElementAdded like AddElement does.
                Assert.True(Stand.Element(1).Duplicate());
                Assert.True(recorder.Await(Events.ElementAdded));
                Assert.True(Stand.Element(2).Remove());
                Assert.True(recorder.Await(Events.ElementRemoved));
            }
            Assert.DoesNotContain(Model.Elements, e => e.Id == 2);

            // A deck and a bag whose lists were never set are removed as well.
            ((Deck)Stand.Element(7)).DeckState.Elements = null;
            ((Bag)Stand.Element(10)).ContainerState.Elements = null;
            // With their lists set to null, Remove still succeeds for both the deck and the bag.
            Assert.True(Stand.Element(7).Remove());
            Assert.True(Stand.Element(10).Remove());
            Assert.DoesNotContain(Model.Elements, e => e.Id == 7 || e.Id == 10);

            using (var recorder = new Recorder())
            {
                // After ModelLoaded, element 1 reports manifest 1011.
                Model.UpgradeElements(1011);
                Assert.True(recorder.Await(Events.ModelLoaded));
            }
            Assert.Equal(1011, Stand.Element(1).Manifest.ElementId);

            // In a game only decks may be removed.
            Stand.LoadTable();
            Assert.False(Stand.Element(1).Remove());
            Assert.True(Stand.Element(7).Remove());
            // The removal reaches the server: Saved reads null once the deck or its Elements
            // property is gone from the saved table.
            Assert.True(Stand.Pump(() => Saved(7, "Elements") == null));
        }
    }
}
