/*
 * When the player may interact and the deck holds cards, the card array is shuffled in place and
 * the deck is saved through the base class. A shuffled event is then raised and listeners are
 * notified; a missing or empty card list returns before any of this.
 */
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
    internal class ShuffleDeckAction : DeckActionBase
    {
        public ShuffleDeckAction(Deck deck) : base(deck)
        {
        }

        public void Execute()
        {
			if (!_deck.AbleInteract()) return;

            if (_deck.DeckState == null || _deck.DeckState.Elements == null || _deck.DeckState.Elements.Length == 0) return;
            _deck.DeckState.Elements.Shuffle();

            Save();

			EventManager.Instance.Raise(new DeckShuffledEvent(_deck, _deck.Model.CurrentPlayer));
			
            ShuffleDeckNotification.Instance.Notify(_deck);
        }
    }
}
