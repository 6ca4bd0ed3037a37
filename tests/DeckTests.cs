/*
 * Exercises deck and bag operations on the loaded game table, using deck 7 and bag 10. After each
 * step it checks the count, the moved element's DeckId and the event raised. It then polls the
 * server's saved table until the stored contents agree with the client. SavedContents reads the
 * Elements property of one element from table 100 as the server holds it.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralvitra.Services.Model.GameElements;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Decks and bags on a game table.
    /// </summary>
    public class DeckTests : StandTest
    {
        /// <summary>
        /// First throws if the saved table has no element with this id; it is only called for deck
        /// 7 and bag 10.
        /// </summary>
        private static int[] SavedContents(int id)
        {
            return Stand.Server.Table(100)["Elements"].First(e => (int)e["GameSetupElementId"] == id)["Properties"]["Elements"].ToObject<int[]>();
        }

        [Fact]
        public void DeckOperations()
        {
            Stand.LoadTable();
            var deck = (Deck)Stand.Element(7);
            using (var recorder = new Recorder())
            {
                // Deck 7 starts with cards 5 and 6, so pushing card 1 makes three.
                Assert.True(Stand.Answered(() => deck.Push(Stand.Element(1))));
                Assert.True(recorder.Await(Events.DeckPushed));
                Assert.Equal(3, deck.Count);
                Assert.Equal(7, Stand.Element(1).State.DeckId);

                Assert.True(Stand.Answered(() => deck.PushToBack(Stand.Element(2))));
                Assert.Equal(2, deck.DeckState.Elements.Last());

                // Pop takes the front of the list, so the expected id is read before popping.
                var top = deck.DeckState.Elements[0];
                Assert.Equal(new[] { top }, Stand.Answered(() => deck.Pop()));
                Assert.True(recorder.Await(Events.DeckPop));
                Assert.Null(Stand.Element(top).State.DeckId);

                // Card 2 comes back because PushToBack put it last.
                Assert.Equal(new[] { 2 }, Stand.Answered(() => deck.PopNFromBack(1)));
                Assert.True(Stand.Answered(() => deck.Shuffle()));
                Assert.True(recorder.Await(Events.DeckShuffled));
            }
            // Four cards after the two pushes, less the two taken by Pop and PopNFromBack, leaves
            // two.
            Assert.Equal(2, deck.Count);
            // Both lists are sorted before comparing, because Shuffle changes the order; Pump
            // polls until the saved copy matches.
            Assert.True(Stand.Pump(() => SavedContents(7).OrderBy(i => i).SequenceEqual(deck.DeckState.Elements.OrderBy(i => i))));
            Assert.True(deck.IsElementsAllowDraw());
            Assert.True(deck.IsElementsAllowShuffle());

            Assert.Equal(2, deck.PopAllElements().Length);
        }

        [Fact]
        public void BagOperations()
        {
            Stand.LoadTable();
            var bag = (Bag)Stand.Element(10);
            using (var recorder = new Recorder())
            {
                Assert.True(bag.CanPush(Stand.Element(11)));
                Assert.True(Stand.Answered(() => bag.Push(Stand.Element(11))));
                Assert.True(recorder.Await(Events.ContainerPushed));
                // Bag 10 held two elements before element 11 went in.
                Assert.Equal(3, bag.Count);

                var taken = Stand.Answered(() => bag.Pop());
                Assert.Single(taken);
                Assert.True(recorder.Await(Events.ContainerPop));
                // The popped element's DeckId is cleared, so it no longer belongs to the bag.
                Assert.Null(Stand.Element(taken[0]).State.DeckId);

                // Asks for up to five elements of type Tokens; Assert.All also passes if none are
                // returned.
                var tokens = bag.PopNFiltered(5, new[] { GameElementType.Tokens });
                Assert.All(tokens, id => Assert.Equal(GameElementType.Tokens, Stand.Element(id).GetElementType()));
            }
            // Only the saved count is compared with the bag's count.
            Assert.True(Stand.Pump(() => SavedContents(10).Length == bag.Count));

            // A locked element may not go into a bag.
            Assert.True(Stand.Element(1).Lock());
            Assert.False(bag.CanPush(Stand.Element(1)));
        }
    }
}
