/*
 * Checks that a deck requested from loose cards first gets a negative temporary id and is then
 * given its lasting id once the master answers, in setup, demo and game modes. It also checks that
 * a failed id request removes the temporary deck again. Each test loads a table through Stand
 * before acting. CreateDeck is the shared step: it makes the request and waits for the validation
 * event.
 */
using System.Linq;
using Ralvitra.Example;
using Ralvitra.Services.Model;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// A deck made of loose cards gets its real id through the master round trip.
    /// </summary>
    public class DeckCreationTests : StandTest
    {
        /// <summary>
        /// Returns the temporary id after asserting that the first DeckValidate event names that
        /// same id; the caller creates the recorder before the request so the event is captured.
        /// </summary>
        private static int CreateDeck(Recorder recorder)
        {
            var temporaryId = Model.RequestCreateDeck(new[] { 1, 2 }, new Vector3(30, 0, 0), new Vector3(), 0);
            // A negative id marks the deck as temporary until the master replaces it.
            Assert.True(temporaryId < 0);
            Assert.True(recorder.Await(Events.DeckValidate));
            Assert.Equal(temporaryId, ((Events.DeckValidatedEvent)recorder.Of(Events.DeckValidate)[0]).TemporaryId);
            return temporaryId;
        }

        [Fact]
        public void TheDeckGetsTheServersIdInEveryMode()
        {
            Stand.Load(() => Model.LoadSetup(10));
            Assert.True(Model.Seats[0].AddElements(Stand.Element(1)));
            using (var recorder = new Recorder())
                CreateDeck(recorder);
            // A card taken from a hand goes back to the table.
            Assert.Empty(Model.Seats[0].Elements);
            // The deck is looked up by its contents, not by id, because its id is no longer the
            // temporary one.
            var deck = Model.Elements.OfType<Deck>().Single(d => d.DeckState.Elements.Contains(1));
            Assert.Equal(5000, deck.Id);
            Assert.Equal(5000, Stand.Element(2).State.DeckId);
            Assert.False(Stand.Element(1).IsInTempDeck);

            // Demo mode is expected to assign 18 where the setup and game modes assign 5000.
            Stand.Load(() => Model.LoadDemo(100));
            using (var recorder = new Recorder())
                CreateDeck(recorder);
            Assert.Equal(18, Stand.Element(1).State.DeckId);

            Stand.LoadTable();
            using (var recorder = new Recorder())
                CreateDeck(recorder);
            Assert.Equal(5000, Stand.Element(1).State.DeckId);
            // The expected text ends partway through the JSON body, so only the start of the state
            // update sent for element 5000 is checked.
            Assert.True(Stand.Received("POST tables/100/party/current/state/update {\"States\":[{\"GameSetupElementId\":5000,\"Property\":1000"));

            // Reloading from the server shows the deck kept both cards in order and card 2 still
            // points at it.
            Assert.True(Host.Load(() => Model.ReloadCurrentTable()));
            Assert.Equal(new[] { 1, 2 }, ((Deck)Stand.Element(5000)).DeckState.Elements);
            Assert.Equal(5000, Stand.Element(2).State.DeckId);

            // No deck is made of an element that is not on the table.
            var count = Model.Elements.Count;
            // Id 4242 names no element, so the element count must not change.
            Model.RequestCreateDeck(new[] { 4242 }, new Vector3(), new Vector3(), 0);
            Assert.Equal(count, Model.Elements.Count);
        }

        [Fact]
        public void AFailedIdRequestDropsTheTemporaryDeck()
        {
            Stand.LoadTable();
            Stand.SignedOut(() =>
            {
                using (var recorder = new Recorder())
                {
                    var temporaryId = Stand.Answered(() => Model.RequestCreateDeck(new[] { 1, 2 }, new Vector3(30, 0, 0), new Vector3(), 0));
                    // Inside SignedOut the id request fails, so DeckInvalidate is awaited instead
                    // of DeckValidate.
                    Assert.True(recorder.Await(Events.DeckInvalidate));
                    Assert.Null(Model.ElementById(temporaryId));
                }
                // After the failure card 1 is neither in a deck nor flagged as being in a
                // temporary deck.
                Assert.Null(Stand.Element(1).State.DeckId);
                Assert.False(Stand.Element(1).IsInTempDeck);
            });
        }
    }
}
