/*
 * Base for deck actions: on construction it snapshots the model elements whose Ids are in the
 * deck's element list, it offers a helper that moves elements to their seat's table, and Save
 * sends the deck's element list plus extra states to the game party in Game or DemoGame mode.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class DeckActionBase
	{
		protected readonly Model _model;
		protected readonly Deck _deck;
		protected readonly Element[] _elementsInDeck;

		public DeckActionBase(Deck deck)
		{
			if (deck == null)
				throw new ArgumentNullException("deck");

			_deck = deck;
			_model = _deck.Model;
			// Taken once at construction; its order follows the model's Elements, not the deck's
			// list.
			_elementsInDeck = _model.Elements.Where(e => deck.DeckState.Elements.Contains(e.Id)).ToArray();
		}

		protected void ProcessSeatElements(Element[] elements)
		{
			if (elements == null || elements.Length < 1)
			{
				return;
			}

			// The first element's seat decides for the whole batch; nothing happens if that
			// element has no seat or no seat has that PositionNo.
			int? seatNo = elements[0].State.Seat;
			if (seatNo == null)
			{
				return;
			}

			Seat seat = _model.Seats.FirstOrDefault(s => s.PositionNo == seatNo.Value);
			if (seat == null)
			{
				return;
			}

			seat.TransferToTable(elements);
		}

		protected void Save(ElementPartyState[] states = null)
		{
			if (_deck.Model == null || _deck.Model.ContentId == null || _deck.Model.Mode != ModelMode.Game && _deck.Model.Mode != ModelMode.DemoGame)
			{
				return;
			}
			var converter = Config.Instance.JsonConverter;

			var stateList = new System.Collections.Generic.List<ElementPartyState> 
			(new ElementPartyState[] 
				{
                    new ElementPartyState()
					{
						GameSetupElementId = _deck.Id,
						Property = ElementProperty.Elements,
						Value = converter.From(_deck.DeckState.Elements)
					}
				}
			);

			if (states != null && states.Length > 0)
			{
				stateList.AddRange(states);
			}

            _deck.Model.ContentId.Value.UpdateGamePartyElements(stateList.ToArray(), null).Execute();

			Config.Instance.Log.Debug($"Saving deck element(s). Deck: '{_deck.Id}', Total elements: '{_deck.DeckState.Elements.Length}'");
		}
	}
}
