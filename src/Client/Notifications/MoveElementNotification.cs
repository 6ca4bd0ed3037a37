/*
 * Syncs a single element's position. Notify raises ElementMovedEvent locally for the current
 * player. When connected, it also sends the element id, the position as three floats and the
 * current player's id. Handle on a receiver looks up the element and the mover, sets the position
 * and raises ElementMovedEvent naming the mover. An unknown element or mover ends handling without
 * any change.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    class MoveElementNotification : INotificationHandler
    {
        MoveElementNotification()
        { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            int elementId = (int) data[(byte) NotificationParameterCode.ElementId];
            Element element = model.ElementById(elementId);
            if (element == null)
                return;

            // The mover comes from UpdaterId in the data, not from the player argument.
            int moverId = (int)data[(byte)NotificationParameterCode.UpdaterId];
            Player mover = model.PlayerById(moverId);
            if (mover == null)
                return;

            var position = (float[])data[(byte)NotificationParameterCode.ElementPosition];

            // Position must be exactly three floats; otherwise the element stays where it is and
            // no event is raised.
            if (position != null && position.Length == 3)
            {
                element.State.Position = new Vector3(position[0], position[1], position[2]);

                EventManager.Instance.Raise(new ElementMovedEvent(element, mover));
            }
        }

        public void Notify(Element element)
        {
            if (element == null)
                return;

            // Without a model, nothing happens, not even the local event.
            if (element.Model != null)
            {
                // Local event
                EventManager.Instance.Raise(new ElementMovedEvent(element, element.Model.CurrentPlayer));

                if (element.Model.Connection != null)
                {                    
                    // Post event with remote flag

                    Vector3 position = element.State.Position;
                    // Only position is sent; rotation is not part of this message.
                    var parameters = new Hashtable(3);               
                    parameters[(byte) NotificationParameterCode.ElementId] = element.Id;
                    parameters[(byte) NotificationParameterCode.ElementPosition] = new[] {position.X, position.Y, position.Z};
                    parameters[(byte)NotificationParameterCode.UpdaterId] = element.Model.CurrentPlayer.Id;
                    element.Model.Connection.Notify((byte)Notification, parameters, false);
                }
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementMoved;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly MoveElementNotification Instance = new MoveElementNotification();
        #endregion
    }
}
