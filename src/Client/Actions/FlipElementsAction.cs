/*
 * Flips a batch of elements, each to a fixed face or to the face the element computes itself,
 * saves the changed faces, including those of elements inside flipped decks, to the game party in
 * one request when playing, and notifies listeners. On request failure, each element still showing
 * its new face gets its old face back.
 */
using System;

using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
	internal class FlipElementsAction
	{
		private readonly Element[] _elements;

		/// <summary>
		/// Both arrays run parallel to _elements, are sized at construction and are overwritten by
		/// each Execute.
		/// </summary>
		private readonly byte[] _prevBottomFaces;
		private readonly byte[] _newBottomFaces;
		/// <summary>
		/// Null means each element picks its own next face through CalculateNewFlipFace.
		/// </summary>
		private readonly byte? _newBottomFace;

		private Player _player;

		public FlipElementsAction(Element[] elements)
			: this(elements, null)
		{}

		public FlipElementsAction(Element[] elements, byte? newBottomFace)
		{
			if (elements == null)
				throw new ArgumentNullException("elements");

			_prevBottomFaces = new byte[elements.Length];
			_newBottomFaces = new byte[elements.Length];
			_newBottomFace = newBottomFace;
			_elements = elements;
		}

		public void Execute()
		{
			Model model = Model.Instance;

			if (model?.AbleInteract() != true || _elements.Length == 0)
            {
                return;
            }
			_player = model.CurrentPlayer;
			var converter = Config.Instance.JsonConverter;

			var changedElements = new System.Collections.Generic.List<ElementPartyState>();
			for (int i = 0; i < _elements.Length; i++)
			{
				var element = _elements[i];

				_prevBottomFaces[i] = element.State.BottomFace;
				_newBottomFaces[i] = _newBottomFace ?? element.CalculateNewFlipFace();
				element.State.BottomFace = _newBottomFaces[i];

				// Unchanged elements get no event and no entry; for example, with faces 0 and 1
				// and a fixed new face 1, only the first is sent.
				if (_newBottomFaces[i] != _prevBottomFaces[i])
				{
					EventManager.Instance.Queue(new ElementFlippedEvent(element, _player));

					changedElements.Add(new ElementPartyState()
					{
						GameSetupElementId = element.Id,
						Property = ElementProperty.BottomFace,
						Value = converter.From(element.State.BottomFace)
					});

					if (element.Manifest.ElementType == GameElementType.Decks)
					{
						var deck = element as Deck;
						if (deck != null)
						{
							var elementsInDeck = deck.Model.ElementsById(deck.DeckState.Elements);

							foreach (var elementInDeck in elementsInDeck)
							{
								// Contained elements take the deck's new face; their previous
								// faces are not recorded.
								elementInDeck.State.BottomFace = _newBottomFaces[i];

								changedElements.Add(new ElementPartyState()
								{
									GameSetupElementId = elementInDeck.Id,
									Property = ElementProperty.BottomFace,
									Value = converter.From(elementInDeck.State.BottomFace)
								});
							}
						}
					}
				}
			}

			// In Game or DemoGame the request is sent even if no face changed, and only an error
			// handler is attached.
			if (model.Mode == ModelMode.Game || model.Mode == ModelMode.DemoGame)
			{
				IWebClient client = model.ContentId.Value.UpdateGamePartyElements(changedElements.ToArray(), null);
				client.OnError += FlipElement_OnError;
				client.Execute();
			}

			Notify();
		}

		private void Notify()
		{
            FlipElementsNotification.Instance.Notify(_elements);

        }

		private void FlipElement_OnError(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;

			Config.Instance.Log.Error(string.Format("Failed to flip elements. Total: '{0}'", _elements.Length), client.Error);

			for (int i = Math.Min(_elements.Length, _prevBottomFaces.Length) - 1; i >= 0; i--)
			{
				var element = _elements[i];
				if (element == null || _prevBottomFaces[i] == _newBottomFaces[i])
				{
					continue;
				}

				var prevBottomFace = _prevBottomFaces[i];
				// Rolls back only if the element still shows the face this action set: prev 0, new
				// 1, now 1 returns to 0, but now 2 is left alone.
				if (element.State.BottomFace == _newBottomFaces[i])
				{
					element.State.BottomFace = prevBottomFace;
					EventManager.Instance.Queue(new ElementFlippedEvent(element, _player));
				}
			}
		}
	}
}
