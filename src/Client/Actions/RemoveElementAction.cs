/*
 * Removes an element, using different rules for each model mode. In Setup mode, a deck's or
 * container's child elements are removed locally first, then the element itself. In Game and
 * DemoGame modes only decks and containers are removed. Temporary ones are removed locally at
 * once; others only after the server confirms the removal, and a server error leaves them in
 * place. In all other cases nothing happens.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
	internal class RemoveElementAction
	{
		private readonly Element _element;
		private readonly Model _model;

		public RemoveElementAction(Element element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			_element = element;
			_model = element.Model;
		}

		public void Execute()
		{
			if (_model == null)
				return;
			
			var currentPlayer = _model.CurrentPlayer;
			if (!currentPlayer.AbleInteract())
				return;
			
			// A deck is recognised by its manifest type and a container by its runtime type. The
			// two checks are separate, so an element can pass both and have both child loops run.
			bool isDeck = _element.Manifest.ElementType == GameElementType.Decks;
			bool isContainer = _element as ContainerBase != null;

			if (_model.Mode == Services.Model.ModelMode.Setup)
			{
				if (isDeck)
				{
					var deck = _element as Deck;
					// If the manifest says deck but the object is not a Deck, Execute returns
					// without removing anything, including the element itself.
					if (deck == null)
						return;
					// The loop works on a copy of the ids, and a null list counts as empty. A
					// child id the model cannot find is logged and skipped.
					foreach (var id in (deck.DeckState.Elements ?? new int[0]).ToArray())
					{
						var child = _model.ElementById(id);
						if (child == null)
							Config.Instance.Log.ErrorFormat("Can't remove element with id '{0}' from deck. Element not found", id);
						else
							_model.RemoveElementInternal(child);
					}
				}

				if (isContainer)
				{
					var container = _element as ContainerBase;
					foreach (var id in (container.ContainerState.Elements ?? new int[0]).ToArray())
					{
						var child = _model.ElementById(id);
						if (child == null)
							Config.Instance.Log.ErrorFormat("Can't remove element with id '{0}' from container. Element not found", id);
						else
							_model.RemoveElementInternal(child);
					}
				}

				RemoveElement();
			}
			else if ((_element.Model.Mode == Services.Model.ModelMode.Game || _element.Model.Mode == Services.Model.ModelMode.DemoGame ) && (isDeck | isContainer))
			{
					if (_element.IsTemporarly)
					{
						RemoveElement();
					}
					else
					{

						// A non-temporary element with no content id on the model is not removed.
						if (_model.ContentId != null)
						{
							var webClient = ApiExtension.RemoveGamePartyElement(_model.ContentId.Value, _element.Id);
							
							webClient.OnComplete += RemoveGamePartyElement_OnComplete;
							webClient.OnError += RemoveGamePartyElement_OnError;
							webClient.Execute();
						}
					}
			}
		}

		/// <summary>
		/// The local removal happens only here, after the server reports success.
		/// </summary>
		private void RemoveGamePartyElement_OnComplete(object sender, EventArgs e)
		{
			Config.Instance.Log.DebugFormat("Element successfully removed. Element: '{0}'", _element.Id);
			RemoveElement();
		}

		private void RemoveElement()
		{
			// Notified first: removal detaches the element from the model and its connection.
			RemoveElementNotification.Instance.Notify(_element);
			_model.RemoveElementInternal(_element);
		}

		private void RemoveGamePartyElement_OnError(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			Config.Instance.Log.Error(String.Format("Failed to removed game party element. Element: '{0}'", _element.Id), webClient.Error);
		}
	}
}
