/*
 * Syncs the final position and rotation of one dropped element. Notify raises a drop event
 * locally, then, when connected, sends the id, the position, the rotation and the last controlling
 * player's id. Handle applies the received transform, clears the element's seat and queues a drop
 * event.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class DropElementNotification : INotificationHandler
	{
	    private const byte ElementIdKey = 10;
	    private const byte SenderPlayerIdKey = 20;
	    private const byte ElementPositionKey = 30;
	    private const byte ElementRotationKey = 40;

	    private DropElementNotification(){}

	    public static readonly DropElementNotification Instance = new DropElementNotification();

        /// <summary>
        /// The dropper comes from the element's own LastControlledPlayer, not from the sent sender
        /// id, which Handle never reads.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

            var elementId = (int) data[ElementIdKey];
            var element = model.ElementById(elementId);
            
            if (element == null) return;

            var droppedBy = model.PlayerById(element.LastControlledPlayer);
            if(droppedBy == null) return;

            var numbers = (float[])data[ElementPositionKey];
            // Arrays of three or more floats are accepted and only the first three are used; a
            // shorter or missing array leaves the current value.
            if (numbers != null && numbers.Length >= 3)
                element.State.Position = new Services.Model.Vector3(numbers[0], numbers[1], numbers[2]);

            numbers = (float[])data[ElementRotationKey];
            if (numbers != null && numbers.Length >= 3)
                element.State.Rotation = new Services.Model.Vector3(numbers[0], numbers[1], numbers[2]);

            // A dropped element belongs to no seat, so the seat is cleared even when no transform
            // was sent.
            element.State.Seat = null;

            EventManager.Instance.Queue(new ElementDroppedEvent(element, droppedBy));
        }


        public void Notify(Element element)
        {
            if (element == null) return;

            if (element.Model != null)
            {
                // This event is raised instead of queued like the other local events in these
                // handlers, and it fires even without a connection.
                EventManager.Instance.Raise(new ElementDroppedEvent(element, element.Model.CurrentPlayer));

                if (element.Model.Connection != null)
                {
                    var list = new Hashtable(4);
                    list[ElementIdKey] = element.Id;

                    // State.Position and State.Rotation must be set. Each is flattened to three
                    // floats in X, Y, Z order, the order in which Handle reads them.
                    var position = element.State.Position;
                    list[ElementPositionKey] = new[] {position.X, position.Y, position.Z};

                    var rotation = element.State.Rotation;
                    list[ElementRotationKey] = new[] {rotation.X, rotation.Y, rotation.Z};
                    
                    list[SenderPlayerIdKey] = element.LastControlledPlayer;

                    element.Model.Connection.Notify((byte)Notification, list, true, false);
                }
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementDropped; }
        }
    }
}
