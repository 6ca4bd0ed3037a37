/*
 * Moves a single element to a new position and rotation, saves it to the server when in a game,
 * and then notifies listeners. The local state is set whenever the element allows interaction,
 * whether or not the server call follows.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    [Obsolete("May be out of date")]
    internal class SyncPositionElementAction
    {
        private readonly Element _element;
        private readonly Vector3 _newPosition;
        private readonly Vector3 _newRotation;

        public SyncPositionElementAction(
            Element element, Vector3 newPosition, Vector3 newRotation)
        {
            if (element == null) throw new ArgumentNullException("element");

            _element = element;
            _newPosition = newPosition;
            _newRotation = newRotation;
        }

        public void Execute()
        {
            if (!_element.AbleInteract()) return;

            // Both values pass through OptimizeAccuracy before being stored, so the stored and
            // sent values agree with each other rather than with the raw input.
            _element.State.Position = _newPosition.OptimizeAccuracy();
            _element.State.Rotation = _newRotation.OptimizeAccuracy();

            // The server update needs an owning model in Game or DemoGame mode, with a content id,
            // and a non-temporary element; in Demo mode or for a temporary element only the local
            // state changes.
            if (_element.Model != null && (_element.Model.Mode == Services.Model.ModelMode.Game || _element.Model.Mode == Services.Model.ModelMode.DemoGame) && _element.Model.ContentId.HasValue && !_element.IsTemporarly)
            {
                var jsonConverter = Config.Instance.JsonConverter;
                ApiExtension.UpdateGamePartyElements(_element.Model.ContentId.Value,
                    new[]
                    {
                        new ElementPartyState
                        {
                            GameSetupElementId = _element.Id,
                            Property = ElementProperty.Position,
                            Value = jsonConverter.From(_element.State.Position),
                        },
                        new ElementPartyState
                        {
                            GameSetupElementId = _element.Id,
                            Property = ElementProperty.Rotation,
                            Value = jsonConverter.From(_element.State.Rotation),
                        },
                        new ElementPartyState
                        {
                            GameSetupElementId = _element.Id,
                            Property = ElementProperty.Seat,
                            Value = jsonConverter.From(_element.State.Seat),
                        }
                    }).Execute();
            }

            // Sent after the local update whether or not the server was called.
            Notifications.SyncPositionElementNotification.Instance.Notify(_element);
        }
    }
}
