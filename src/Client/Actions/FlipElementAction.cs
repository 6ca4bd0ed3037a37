/*
 * Flips one element to a given bottom face: the change is applied locally, announced and notified
 * at once, then saved to the game party when playing, and a deck carries the same face to every
 * element it holds. If the save fails, the element's own face is put back and listeners are told
 * again.
 */
using System;

using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
	internal class FlipElementAction
	{
		private readonly Element _element;

		private readonly byte _newBottomFace;

		/// <summary>
		/// The face before the latest Execute, used by the error handler.
		/// </summary>
		private byte _prevBottomFace;

		public FlipElementAction(Element element, byte bottomFace)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			_element = element;
			_newBottomFace = bottomFace;
		}

		public void Execute()
		{
			if (!_element.AbleInteract())
				return;

			_prevBottomFace = _element.State.BottomFace;
			_element.State.BottomFace = _newBottomFace;

			// Raised even when the new face equals the old one; the rollback path queues its event
			// instead.
			EventManager.Instance.Raise(new ElementFlippedEvent(_element, _element.Model.CurrentPlayer));

			Notify();

			// Temporary elements stay local only.
			if ((_element.Model.Mode == ModelMode.Game || _element.Model.Mode == ModelMode.DemoGame) && !_element.IsTemporarly)
			{
				var converter = Config.Instance.JsonConverter;
				var changedElements = new System.Collections.Generic.List<ElementPartyState>();

				changedElements.Add(new ElementPartyState()
				{
					GameSetupElementId = _element.Id,
					Property = ElementProperty.BottomFace,
					Value = converter.From(_element.State.BottomFace)
				});

				// For a deck, each contained element gets the same face and its own entry; a deck
				// holding five elements sends six entries.
				if (_element.Manifest.ElementType == GameElementType.Decks)
				{
					var deck = _element as Deck;
					if (deck != null)
					{
						var elementsInDeck = deck.Model.ElementsById(deck.DeckState.Elements);

						foreach (var elementInDeck in elementsInDeck)
						{
							elementInDeck.State.BottomFace = _newBottomFace;

							changedElements.Add(new ElementPartyState()
							{
								GameSetupElementId = elementInDeck.Id,
								Property = ElementProperty.BottomFace,
								Value = converter.From(elementInDeck.State.BottomFace)
							});
						}
					}
				}

                IWebClient client = _element.Model.ContentId.Value.UpdateGamePartyElements(changedElements.ToArray(), null);
				client.OnComplete += FlipElement_OnComplete;
				client.OnError += FlipElement_OnError;
				client.Execute();
			}
		}

		private void Notify()
		{
            FlipElementNotification.Instance.Notify(_element);
        }

		private void FlipElement_OnComplete(object sender, EventArgs e)
		{
			Config.Instance.Log.DebugFormat("Element successfully flipped. Element: '{0}', BottomFace: '{1}'", _element.Id, _element.State.BottomFace);
		}

		private void FlipElement_OnError(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;

			Config.Instance.Log.Error(string.Format("Failed to flip element. Element: '{0}'", _element.Id), client.Error);

			// Restores only when the face still differs from the saved one, so listeners are not
			// told about a change that did not happen.
			if (_element.State.BottomFace != _prevBottomFace)
			{
				_element.State.BottomFace = _prevBottomFace;

				EventManager.Instance.Queue(new ElementFlippedEvent(_element, _element.Model.CurrentPlayer));

				Notify();
			}
		}
	}
}
