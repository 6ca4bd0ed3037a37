/*
 * Moves elements into a seat's hand together with their faces. Notify sends the seat's position
 * number, the element ids, each element's bottom face in the same order and a player id; it
 * changes nothing locally. Handle finds the seat by its position number, applies the faces, adds
 * the ids to the seat, and queues a hand-update event and a moved-to-hand event.
 */
using System.Collections;
using System.Linq;
using Ralvitra.Client.Notifications;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    internal class ElementsAddToSeatNotification : INotificationHandler
    {
        private const byte SenderPlayerIdKey = 20;
        private const byte ElementFacesKey = 50;
        private const byte ElementsIdsKey = 70;
        private const byte SeatPositionKey = 85;

        private ElementsAddToSeatNotification(){}

        public static readonly ElementsAddToSeatNotification Instance = new ElementsAddToSeatNotification();

        /// <summary>
        /// Ids and faces are paired by index, so both arrays must be present and of equal length.
        /// Otherwise an error is logged and nothing changes.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
        {
            Config.Instance.Log.DebugFormat("<color=yellow>Handle notify seat</color>");

            if (model == null || player == null) return;
            if (data == null || data.Count == 0) return;

            var seatPosition = (int) data[SeatPositionKey];
            var seat = model.Seats.FirstOrDefault(a => a.PositionNo == seatPosition);
            if (seat == null) return;

            var elementsIds = (int[]) data[ElementsIdsKey];
            var bottomFaces = (byte[])data[ElementFacesKey];

            Config.Instance.Log.DebugFormat("<color=yellow>Handle notify seat '{0}'</color>", seat.Color);

            if (elementsIds == null || bottomFaces == null || bottomFaces.Length != elementsIds.Length)
            {
                Config.Instance.Log.ErrorFormat("ElementsAddToSeatNotification failed. ids '{0}', faces {1}. Seat position '{2}'", elementsIds, bottomFaces, seatPosition);
                return;
            }

            for (int i = 0; i < elementsIds.Length; i++)
            {
                var elementId = elementsIds[i];

                var element = model.ElementById(elementId);
                // An unknown id gets no face but is still passed to the seat below, because the
                // whole array is added.
                if(element == null) continue;
                element.State.BottomFace = bottomFaces[i];
            }

            // Faces are set before the elements join the seat.
            seat.AddElementsInternal(elementsIds);

            EventManager.Instance.Queue(new SeatHandUpdatedEvent(seat));

            // The sender id is read only after the seat has changed. If no player matches it, the
            // event is queued with a null player.
            var playerId = (int)data[SenderPlayerIdKey];
            var addingPlayer = model.Players.FirstOrDefault(p => p.Id == playerId);
            EventManager.Instance.Queue(new ElementsMovedToHandEvent(new System.Collections.Generic.KeyValuePair<Player, int[]>(addingPlayer, elementsIds)));
        }

        public void Notify(Seat target, Element[] elements, int playerId)
        {
            if (target == null || elements == null || elements.Length == 0) return;

            if (target.Model != null && target.Model.Connection != null)
            {
                var list = new Hashtable(4);
                list[SeatPositionKey] = target.PositionNo;

                list[ElementsIdsKey] = elements.Select(e => e.Id).ToArray();
                list[ElementFacesKey] = elements.Select(e => e.State.BottomFace).ToArray();

                list[SenderPlayerIdKey] = playerId;

                target.Model.Connection.Notify((byte)Notification, list, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementsAddToSeat; }
        }
    }
}
