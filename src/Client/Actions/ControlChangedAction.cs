/*
 * Sets or clears the controlling player on the given elements that allow control, then notifies
 * listeners with only those elements.
 */
using System;
using System.Linq;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class ControlChangedAction
	{
		private readonly Element[] _elements;
		private readonly int? _controllerId;

		public ControlChangedAction(Model model, int? controllerId, params Element[] elements)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			if (elements == null)
				throw new ArgumentNullException("elements");

			_elements = elements;
			_controllerId = controllerId;
		}

		public void Execute()
		{
			var model = Model.Instance;
			// Uses the global Model.Instance, not the constructor's model; releasing control (null
			// id) goes ahead even when the model can't be interacted with, but taking control does
			// not.
			if (model == null || (!model.AbleInteract() && _controllerId != null) || _elements.Length == 0)
				return;

			var controlledElements = _elements.Where(e => e.AbleForControl()).ToArray();
			foreach (var element in controlledElements)
			{
				element.ControlledBy = _controllerId;
				// On release, LastControlledPlayer keeps the previous controller.
				if (_controllerId != null)
					element.LastControlledPlayer = _controllerId.Value;
			}

			Config.Instance.Log.DebugFormat("<color=green>Execute ControlChangedAction. Total: '{0}', controllerId '{1}'.</color>", controlledElements.Length, _controllerId);
            ControlChangedNotification.Instance.Notify(controlledElements, _controllerId);
		}
	}
}
