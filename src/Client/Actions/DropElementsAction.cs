/*
 * Moves a batch of elements to new positions and rotations given by parallel arrays, queues a
 * dropped event for each, saves the changes to the game party in one request when playing, and
 * then notifies listeners with the full input array, nulls included.
 */
using System;

using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;
using Vector3Service = Ralvitra.Services.Model.Vector3;

namespace Ralvitra.Client.Actions
{
	internal class DropElementsAction
	{
		private readonly Model _model;
		private readonly Element[] _elements;
		private readonly Vector3Service[] _newPosition;
		private readonly Vector3Service[] _newRotation;

		public DropElementsAction(Model model, Element[] elements, Vector3Service[] newPosition, Vector3Service[] newRotation)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			if (elements == null)
				throw new ArgumentNullException("elements");
			if (newPosition == null)
				throw new ArgumentNullException("newPosition");
			// Arrays must match by index: position i and rotation i belong to element i.
			if (elements.Length != newPosition.Length || elements.Length != newRotation.Length)
				throw new ArgumentException("Invalid array size");

			_model = model;
			_elements = elements;
			_newPosition = newPosition;
			_newRotation = newRotation;
		}

		public void Execute()
		{
			var model = Model.Instance;
            // Interaction is checked on the global Model.Instance, while the mode and ContentId
            // below come from the constructor's model.
            if (model?.AbleInteract() != true || _elements.Length == 0)
            {
                return;
            }

			Config.Instance.Log.DebugFormat("Execute DropElementsAction. _elements.Length {0}", _elements.Length);

			int length = _elements.Length;
			for (int i = 0; i < length; i++)
			{
				var element = _elements[i];
				if (element == null)
				{
					continue;
				}

				// Null entries are skipped in both loops, which keeps indices aligned with the
				// vector arrays.
				element.State.Position = _newPosition[i].OptimizeAccuracy(3);
				element.State.Rotation = _newRotation[i].OptimizeAccuracy(3);
				EventManager.Instance.Queue(new ElementDroppedEvent(element, model.CurrentPlayer));
			}

			if ((_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame) && _model.ContentId != null)
			{
				var converter = Config.Instance.JsonConverter;
				var changedElements = new System.Collections.Generic.List<ElementPartyState>();

				// Three entries per element (Position, Rotation, Seat) go in one request; for
				// example, four elements with one null yield nine entries.
				for (int i = 0; i < length; i++)
				{
					var element = _elements[i];
					if (element == null)
					{
						continue;
					}

					changedElements.Add(new ElementPartyState()
					{
						GameSetupElementId = element.Id,
						Property = ElementProperty.Position,
						Value = converter.From(element.State.Position)
					});

					changedElements.Add(new ElementPartyState()
					{
						GameSetupElementId = element.Id,
						Property = ElementProperty.Rotation,
						Value = converter.From(element.State.Rotation)
					});

					changedElements.Add(new ElementPartyState()
					{
						GameSetupElementId = element.Id,
						Property = ElementProperty.Seat,
						Value = converter.From(element.State.Seat)
					});
				}

                // No handlers are attached, so nothing here reacts to the request's outcome.
                _model.ContentId.Value.UpdateGamePartyElements(changedElements.ToArray(), null).Execute();
			}

			Notify();
		}

        private void Notify()
		{
            DropElementsNotification.Instance.Notify(_elements);
        }
    }
}
