/*
 * Execute marks each given element as selected by the current player. It keeps the previous
 * selector of element i in slot i of a parallel array, and queues one selection event per element
 * before a single notification for the whole set. Nothing is sent to the server in Execute.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class SelectElementsAction
	{
		private readonly Element[] _elements;
		private int?[] _prevSelectedBy;
		private Player _player;

		public SelectElementsAction(params Element[] elements)
		{
			if(elements == null) throw new ArgumentNullException("elements");
			_elements = elements;
		}

		public void Execute()
		{
			var model = Model.Instance;
			// No model, no interaction allowed or an empty list returns before any state is
			// recorded.
			if (model == null || !model.AbleInteract() || _elements.Length == 0) return;
			
			_player = model.CurrentPlayer;
			// A fresh array on each run, so only the latest Execute's previous selectors are kept;
			// a null entry means the element had no selector.
			_prevSelectedBy = new int?[_elements.Length];

			for (var i = 0; i < _elements.Length; i++)
			{
				var element = _elements[i];

				_prevSelectedBy[i] = element.SelectedBy;
				element.SelectedBy = _player.Id;

				EventManager.Instance.Queue(new ElementSelectionChangedEvent(element, _player));
			}

			Notify();
		}

		private void Notify()
		{
			SelectElementsNotification.Instance.Notify(_elements);
		}

		private void SelectElements_OnError(object sender, EventArgs e)
		{
			var model = Model.Instance;
			if (model == null) return;

			var webCall = (IWebClient)sender;
			Config.Instance.Log.Error("Failed to select elements.", webCall.Error);

			var minCount = Math.Min(_elements.Length, _prevSelectedBy.Length);
			for (var i = minCount - 1; i >= 0; i--)
			{
				var element = _elements[i];
				if (element != null && (_prevSelectedBy[i] != element.SelectedBy && element.SelectedBy == _player.Id))
				{
					element.SelectedBy = _prevSelectedBy[i];
					EventManager.Instance.Queue(new ElementSelectionChangedEvent(element, _player));
				}
			}
		}
	}
}
