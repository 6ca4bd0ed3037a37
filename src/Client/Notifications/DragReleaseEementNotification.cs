/*
 * Relays the end of an element drag. Notify queues a drag-release event for the current player on
 * this client, then, when connected, sends the element id and the current player's id. Handle
 * resolves both ids and queues the same event for the releasing player.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class DragReleaseEementNotification : INotificationHandler
	{
	    private const byte ElementIdKey = 10;
	    private const byte SenderPlayerIdKey = 20;

	    private DragReleaseEementNotification(){}

	    public static readonly DragReleaseEementNotification Instance = new DragReleaseEementNotification();

        /// <summary>
        /// Unlike most handlers here, this one neither checks nor uses the player argument; the
        /// releasing player comes from the payload. An unknown element or player drops the message
        /// without a log entry.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null) return;
            if (data == null || data.Count == 0) return;

            var elementId = (int) data[ElementIdKey];
            var element = model.ElementById(elementId);

            if (element == null) return;

            var playerId = (int)data[SenderPlayerIdKey];
            var releasingPlayer = model.PlayerById(playerId);
            if (releasingPlayer == null) return;

            EventManager.Instance.Queue(new ElementDragReleaseEvent(element, releasingPlayer));
        }

        public void Notify(Element element)
        {
            if (element == null || element.Model == null) return;
            // all actions go for all players, we shoul notify self
            EventManager.Instance.Queue(new ElementDragReleaseEvent(element, element.Model.CurrentPlayer));

            // The local event above is queued even without a connection; only the sending depends
            // on the connection.
            if (element.Model != null && element.Model.Connection != null)
            {
                var list = new Hashtable(2);
                list[ElementIdKey] = element.Id;

                list[SenderPlayerIdKey] = element.Model.CurrentPlayer.Id;

                element.Model.Connection.Notify((byte)Notification, list, true, false);
            }
        }

        public NotificationCode Notification
        {
            get {  return NotificationCode.ElementDragRelease; }
        }

    }
}
