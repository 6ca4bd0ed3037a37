/*
 * Takes element ids off a deck and lays those elements at the deck's position, rotation and bottom
 * face. The deck's BottomFace and the fromBack flag together choose which end the ids come from.
 * The constructor fixes the count once. Execute rewrites the deck's id list and builds one update
 * for the deck's position, then four updates for each popped element. It passes them to Save and
 * sends a notification with the popped ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class PopElementsFromDeckAction : DeckActionBase
	{
		private readonly int _total;
		private readonly bool _fromBack;

		/// <summary>
		/// Popping elements from deck
		/// </summary>
		/// <param name="deck">Deck</param>
		/// <param name="total">Number of elements</param>
		public PopElementsFromDeckAction(Deck deck, int total, bool fromBack = false)
			: base(deck)
		{
			if (total <= 0)
				total = 1;
			_fromBack = fromBack;
			// The count is forced to at least 1 and then capped at the current deck size. An empty
			// deck gives 0, so Execute returns early.
			_total = Math.Min(total, _deck.DeckState.Elements.Length);
		}

		public int[] Popped { get; private set; }

		public void Execute()
		{
			if (!_deck.AbleInteract())
				return;

			if (_total < 1)
				return;

			var elements = new List<int>(_deck.DeckState.Elements);

			//Hack for bringing last elements of deck from invisible to visible(LTKFIX-27266) and 'fromBack' pop(LTKFIX-30808)
			if (_deck.State.BottomFace == 0 ^ _fromBack)
				elements.Reverse();

			// The list was reversed only when exactly one of "BottomFace is 0" and fromBack holds,
			// because == binds tighter than ^. For example, BottomFace 0 without fromBack pops
			// from the end of the list, and BottomFace 0 with fromBack pops from the front. The
			// same test below undoes the reversal.
			var popped = elements.Take(_total).ToArray();
			elements.RemoveRange(0, _total);

			if (_deck.State.BottomFace == 0 ^ _fromBack)
				elements.Reverse();

			_deck.DeckState.Elements = elements.ToArray();

			var converter = Config.Instance.JsonConverter;
			var partyUpdates = new List<ElementPartyState>();
			// The deck's own Position entry comes first in the batch, ahead of all element
			// entries.
			partyUpdates.AddRange(new[]
				{
					new ElementPartyState { GameSetupElementId = _deck.Id, Property = ElementProperty.Position, Value = converter.From(_deck.State.Position) },
				});

			foreach (var element in _deck.Model.ElementsById(popped))
			{
				element.State.DeckId = null;
				// Popped elements take the deck's BottomFace. The DeckId entry below has no Value,
				// which matches the null set here.
				element.State.BottomFace = _deck.State.BottomFace;
				element.State.Position = _deck.State.Position;
				element.State.Rotation = _deck.State.Rotation;
				Config.Instance.Log.Debug(String.Format("Pop from deck. As part of deck '{0}' updating element '{1}' Position with '{2}' value.", _deck.Id, element.Id, _deck.State.Position));
				
				partyUpdates.AddRange(new[]
					{
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.DeckId },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.BottomFace, Value = converter.From(element.State.BottomFace) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Position, Value = converter.From(element.State.Position) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Rotation, Value = converter.From(element.State.Rotation) },
					});
			}

			// Popped stays null if Execute returned before this point.
			Popped = popped.ToArray();

			Save(partyUpdates.ToArray());
			PopFromDeckNotification.Instance.Notify(_deck, popped.ToArray());
		}
	}
}
