/*
 * Moves one element: if it can be interacted with, its state position is replaced and a move
 * notification is sent; otherwise nothing changes.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class MoveElementAction
    {
        private readonly Element _element;
        private readonly Vector3 _newPosition;
        
        public MoveElementAction(Element element, Vector3 newPosition)
        {
            if (element == null) throw new ArgumentNullException("element");
            _element = element;
            _newPosition = newPosition;
        }

        public void Execute()
        {
            if (!_element.AbleInteract())
                return;

            // Set before notifying, so the notified element already holds the new position.
            _element.State.Position = _newPosition;
            MoveElementNotification.Instance.Notify(_element);
        }
    }
}
