/*
 * Adds elements to a deck's id list, skipping ids already present and repeats. The deck's
 * BottomFace and the toBack flag choose whether new ids are appended or prepended. Seated elements
 * go to ProcessSeatElements before their Seat is cleared. Each added element then takes the deck's
 * id, bottom face, rotation and position. Five property updates per element go to Save, and the
 * notification carries the added ids and the toBack flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class PushElementsToDeckAction : DeckActionBase
	{
		private readonly Element[] _elements;
		private readonly bool _toBack;

		public PushElementsToDeckAction(Deck deck, Element[] elements, bool toBack = false) : base(deck)
		{
			_toBack = toBack;
			_elements = elements;
		}

		public void Execute()
		{
			if (!_deck.AbleInteract())
				return;
			
			if (_elements == null || _elements.Length == 0)
				return;
			
			if (_deck.DeckState.Elements == null)
				_deck.DeckState.Elements = new int[0];
			var elements = new List<int>(_deck.DeckState.Elements);

			// For example, a deck [1,2] given ids 2, 5, 5 adds only [5].
			List<int> pushedElements = _elements.Where(e => !elements.Contains(e.Id)).Select(e => e.Id).Distinct().ToList();
            
			// Because == binds tighter than ^, ids are appended when exactly one of "BottomFace is
			// 0" and toBack is true. For example, a deck [1,2] receiving [5] becomes [1,2,5] with
			// BottomFace 0 and no toBack, and [5,1,2] with BottomFace 0 and toBack.
			if (_deck.State.BottomFace == 0 ^ _toBack)
				elements.AddRange(pushedElements);
			else
				elements.InsertRange(0, pushedElements);

			var converter = Config.Instance.JsonConverter;
			var partyUpdates = new List<ElementPartyState>();

			var elementsToAdd = _elements.Where(e => pushedElements.Contains(e.Id)).ToArray();
			// This must run before the loop below, which sets Seat to null. After that the seated
			// elements could no longer be found.
			ProcessSeatElements(elementsToAdd.Where(e => e.State.Seat != null).ToArray());
				
			_deck.DeckState.Elements = elements.ToArray();
			
			foreach (var element in elementsToAdd)
			{
				element.State.DeckId = _deck.Id;
				element.State.BottomFace = _deck.State.BottomFace;
				element.State.Rotation = _deck.State.Rotation;
				element.State.Position = _deck.State.Position;
				element.State.Seat = null;
				Config.Instance.Log.Debug(String.Format("Push to deck. As part of deck '{0}' updating element '{1}' BottomFace with '{2}' value.", _deck.Id, element.Id, _deck.State.BottomFace));
				
				// The Seat entry has no Value, matching the null Seat just set.
				partyUpdates.AddRange(new[]
					{
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.DeckId, Value = converter.From(element.State.DeckId) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Seat},
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.BottomFace, Value = converter.From(element.State.BottomFace) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Position, Value = converter.From(element.State.Position) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Rotation, Value = converter.From(element.State.Rotation) },
					});
			}
			
			Save(partyUpdates.ToArray());
			PushToDeckNotification.Instance.Notify(_deck, pushedElements.ToArray(), _toBack);
		}
	}
}
