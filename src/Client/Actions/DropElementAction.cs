/*
 * Places one element at a new position and rotation, saves both plus its seat to the game party
 * when playing, and then notifies listeners.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;

using Ralvitra.Services.Model;
using Vector3Service = Ralvitra.Services.Model.Vector3;

namespace Ralvitra.Client.Actions
{
	internal class DropElementAction
	{
		private readonly Element _element;

		private readonly Vector3Service _newPosition;

		private readonly Vector3Service _newRotation;

		public DropElementAction(Element element, Vector3Service newPosition, Vector3Service newRotation)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			_element = element;
			_newPosition = newPosition;
			_newRotation = newRotation;
		}

		public void Execute()
		{
			if (!_element.AbleInteract())
				return;

            // Both vectors pass through OptimizeAccuracy(3) before being stored, so the saved
            // values are the processed ones, not the raw input.
            _element.State.Position = _newPosition.OptimizeAccuracy(3);
			_element.State.Rotation = _newRotation.OptimizeAccuracy(3);

            // Saved only in Game or DemoGame mode with a ContentId, and never for temporary
            // elements; the request has no handlers, while the notification below goes out in
            // every case once interaction is allowed.
            if (_element.Model != null && (_element.Model.Mode == ModelMode.Game || _element.Model.Mode == ModelMode.DemoGame)
				&& _element.Model.ContentId != null && !_element.IsTemporarly)
			{
                var converter = Config.Instance.JsonConverter;
                _element.Model.ContentId.Value.UpdateGamePartyElements(new ElementPartyState[] 
                {
                        new ElementPartyState()
						{
							// Seat is sent although this action does not change it.
							GameSetupElementId = _element.Id,
							Property = ElementProperty.Position,
							Value = converter.From(_element.State.Position)
						},

						new ElementPartyState()
						{
							GameSetupElementId = _element.Id,
							Property = ElementProperty.Rotation,
							Value = converter.From(_element.State.Rotation)
						},

						new ElementPartyState()
						{
							GameSetupElementId = _element.Id,
							Property = ElementProperty.Seat,
							Value = converter.From(_element.State.Seat)
						}

				}, null).Execute();
            }

            DropElementNotification.Instance.Notify(_element);
        }
	}
}
