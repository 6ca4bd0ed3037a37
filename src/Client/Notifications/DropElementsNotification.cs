/*
 * Syncs a drop of several elements in one message. Notify sends the ids as one array and the
 * positions and rotations as flat float arrays, three floats per element in id order, plus the
 * first element's last controlling player. Handle walks the ids, applies each element's triple and
 * queues one drop event per element. Every event credits the player resolved from the first
 * element.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class DropElementsNotification : INotificationHandler
	{
	    private const byte ElementIdKey = 10;
	    private const byte SenderPlayerIdKey = 20;
	    private const byte ElementPositionKey = 30;
	    private const byte ElementRotationKey = 40;

	    private DropElementsNotification(){}

	    public static readonly DropElementsNotification Instance = new DropElementsNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

            var elementsIds = (int[]) data[ElementIdKey];
            if (elementsIds == null || elementsIds.Length == 0) 
                return;

            // Only the first element decides the dropper; if it is unknown, the whole batch is
            // ignored.
            var element = model.ElementById(elementsIds[0]);
            if (element == null) return;

            var droppedBy = model.PlayerById(element.LastControlledPlayer);
            if(droppedBy == null) return;

            var positions = (float[])data[ElementPositionKey];
            var rotations = (float[])data[ElementRotationKey];
            for (int i = 0; i < elementsIds.Length; i++)
            {
                var elId = elementsIds[i];
                var el = model.ElementById(elId);
                if(el == null) continue;

                // Element i's values start at index 3i: for i = 2 they are read from indices 6, 7
                // and 8. An unknown id is skipped but still owns its slot, because the offset
                // comes from i and not from a count of applied elements.
                var i3 = i * 3;
                // This returns instead of continuing, so elements before this one keep their new
                // transform and later ones keep their old values.
                if (positions.Length < i3 + 2 || rotations.Length < i3 + 2)
                    return;

                el.State.Position = new Services.Model.Vector3(positions[i3], positions[i3 + 1], positions[i3 + 2]);
                el.State.Rotation = new Services.Model.Vector3(rotations[i3], rotations[i3 + 1], rotations[i3 + 2]);

                EventManager.Instance.Queue(new ElementDroppedEvent(el, droppedBy));
            }
        }


        /// <summary>
        /// Sends only. Unlike DropElementNotification, it raises no local event, and it takes the
        /// model from Model.Instance rather than from the elements.
        /// </summary>
        public void Notify(Element[] elements)
        {
            if (elements == null || elements.Length == 0) return;


            var model = Model.Instance;
            if (model != null && model.Connection != null)
            {
                var list = new Hashtable(4);
                list[ElementIdKey] = 
                    elements.Select(e => e.Id).ToArray();
                

                list[ElementPositionKey] = 
                    elements.SelectMany(e => new[] { e.State.Position.X, e.State.Position.Y, e.State.Position.Z })
                    .ToArray();

                list[ElementRotationKey] = 
                    elements.SelectMany(e => new[] { e.State.Rotation.X, e.State.Rotation.Y, e.State.Rotation.Z })
                    .ToArray();

                list[SenderPlayerIdKey] = elements[0].LastControlledPlayer;

                model.Connection.Notify((byte)Notification, list, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementsDropped; }
        }
    }
}
