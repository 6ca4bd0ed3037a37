/*
 * Clears the selection of the given elements locally, queuing a selection-changed event per
 * element and then notifying listeners; the error handler restores earlier selections from the
 * values saved during Execute.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class DeselectElementsAction
	{
		private readonly Element[] _elements;
		private Player _player;
		/// <summary>
		/// Parallel to _elements by index and refilled on each Execute.
		/// </summary>
		private int?[] _prevSelectedBy;

		public DeselectElementsAction(params Element[] elements)
		{
			if (elements == null)
				throw new ArgumentNullException("elements");

			_elements = elements;
		}

		public void Execute()
		{
			var model = Model.Instance;
			if (model == null || _elements.Length == 0)
				return;

			_player = model.CurrentPlayer;
			_prevSelectedBy = new int?[_elements.Length];
			for (int i = 0; i < _elements.Length; i++)
			{
				var element = _elements[i];
				_prevSelectedBy[i] = element.SelectedBy;
				element.SelectedBy = null;
				EventManager.Instance.Queue(new ElementSelectionChangedEvent(element, _player));
			}

			Notify();
        }

		private void Notify()
		{
            SelectElementsNotification.Instance.Notify(_elements);
		}

		private void DeselectElements_OnError(object sender, EventArgs e)
		{
			var model = Model.Instance;
			if (model == null)
				return;

			IWebClient client = (IWebClient)sender;
			Config.Instance.Log.Error("Failed to deselect elements.", client.Error);

			// Walks back over both arrays; an element is restored only when it is still unselected
			// and had a selector before, so a selection made since is kept. Example: saved 4, now
			// null, gets 4 back; now 7, stays 7.
			for (int i = Math.Min(_elements.Length, _prevSelectedBy.Length) - 1; i >= 0; i--)
			{
				var element = _elements[i];
				if (element == null)
				{
					continue;
				}

				int? prevSelectedBy = _prevSelectedBy[i];
				if (element.SelectedBy == null && prevSelectedBy != null)
				{
					element.SelectedBy = prevSelectedBy;
					EventManager.Instance.Queue(new ElementSelectionChangedEvent(element, _player));
				}
			}
        }
	}
}
