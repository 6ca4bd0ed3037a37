/*
 * Moves a batch of elements to new positions and rotations locally, then pushes each element's
 * position, rotation and seat to the server in one update. The arrays are parallel: index i of the
 * position and rotation arrays belongs to element i, and the overwritten values are kept in
 * matching arrays. A sync event is queued per element during the loop, and one batch notification
 * follows the server call.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    [Obsolete("May be out of date")]
    internal class SyncElementsAction
    {
        private readonly Model _model;
        private readonly Element[] _elements;
        private readonly Vector3[] _newPosition;
        private readonly Vector3[] _newRotation;
        private readonly Vector3[] _prevPosition;
        private readonly Vector3[] _prevRotation;

        public SyncElementsAction(Model model, Element[] elements, Vector3[] newPosition, Vector3[] newRotation)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (elements == null) throw new ArgumentNullException("elements");
            if (newPosition == null) throw new ArgumentNullException("newPosition");

            // Arrays of different length would break the index pairing, for example three elements
            // with only two positions.
            if (elements.Length != newPosition.Length || elements.Length != newRotation.Length)
                throw new ArgumentException("Invalid array size");

            _model = model;
            _elements = elements;
            _newPosition = newPosition;
            _newRotation = newRotation;
            _prevPosition = new Vector3[newPosition.Length];
            _prevRotation = new Vector3[newRotation.Length];
        }

        public void Execute()
        {
            if (!_model.AbleInteract() || _elements.Length == 0) return;

            var player = _model.CurrentPlayer;
            var jsonConverter = Config.Instance.JsonConverter;
            var newElementState = new List<ElementPartyState>();

            // Walks from the last index to the first, so events and state records come out in
            // reverse input order; null elements are skipped and leave their previous-value slots
            // at default.
            for (var idx = _elements.Length - 1; idx >= 0; idx--)
            {
                var elem = _elements[idx];

                if (elem == null) continue;

                // Keeps the values being overwritten, indexed like the inputs.
                _prevPosition[idx] = elem.State.Position;
                _prevRotation[idx] = elem.State.Rotation;

                elem.State.Position = _newPosition[idx].OptimizeAccuracy();
                elem.State.Rotation = _newRotation[idx].OptimizeAccuracy();

                newElementState.Add(new ElementPartyState
                {
                    GameSetupElementId = elem.Id,
                    Property = ElementProperty.Position,
                    Value = jsonConverter.From(elem.State.Position)
                });

                newElementState.Add(new ElementPartyState
                {
                    GameSetupElementId = elem.Id,
                    Property = ElementProperty.Rotation,
                    Value = jsonConverter.From(elem.State.Rotation)
                });
                
                newElementState.Add(new ElementPartyState
                {
                    GameSetupElementId = elem.Id,
                    Property = ElementProperty.Seat,
                    Value = jsonConverter.From(elem.State.Seat)
                });

                EventManager.Instance.Queue(new ElementPositionSyncedEvent(elem, player));
            }

            // This check runs after the loop, so when it throws, element states have already
            // changed and sync events are already queued.
            if (_model.ContentId != null)
                ApiExtension.UpdateGamePartyElements(_model.ContentId.Value, newElementState.ToArray()).Execute();
            else
                throw new NullReferenceException("Model.ContentId");

            Notify();
        }

        private void Notify()
        {
            SyncElementsNotification.Instance.Notify(_elements);
        }
    }
}
