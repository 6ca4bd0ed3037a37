/*
 * Completes moving elements out of a seat's hand onto the table. Notify sends the seat's position
 * number, the element ids and a player id, and changes no local state. Handle removes the ids from
 * the seat, then queues a hand-update event for the seat and a transfer event that pairs the
 * resolved player with the ids.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class ElementsTransferToTableNotification : INotificationHandler
	{
	    private const byte SeatPositionKey = 10;
	    private const byte SenderPlayerIdKey = 20;
	    private const byte ElementsIdsKey = 70;

	    private ElementsTransferToTableNotification(){}

	    public static readonly ElementsTransferToTableNotification Instance = new ElementsTransferToTableNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
		    Config.Instance.Log.DebugFormat("<color=yellow>Handle notify seat</color>");

			if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

		    var seatPosition = (int) data[SeatPositionKey];
		    var seat = model.Seats.FirstOrDefault(a => a.PositionNo == seatPosition);
		    if (seat == null) return;

			// The ids are read before the second log line but checked after it, so the seat's
			// colour is logged even when the id array is null.
			var elementsIds = (int[])data[ElementsIdsKey];

		    Config.Instance.Log.DebugFormat("<color=yellow>Handle notify seat '{0}'</color>", seat.Color);

		    if (elementsIds == null) return;

		    // Only the seat's membership changes; the elements' own state is not touched.
		    seat.RemoveElementsInternal(elementsIds);

		    var playerId = (int) data[SenderPlayerIdKey];
		    // An unknown player id gives a null player in the event, after the seat change has
		    // already happened.
		    var foundPlayer = model.Players.FirstOrDefault(p => p.Id == playerId);

		    EventManager.Instance.Queue(new SeatHandUpdatedEvent(seat));
		    EventManager.Instance.Queue(new ElementsTransferToTableEvent(new System.Collections.Generic.KeyValuePair<Player, int[]>(foundPlayer, elementsIds)));
		}

		public void Notify(Seat target, int[] ids, int playerId)
		{
            if (target == null || ids == null) return;

		    if (target.Model != null && target.Model.Connection != null)
		    {
		        var list = new Hashtable(3);
		        list[SeatPositionKey] = target.PositionNo;
		        list[ElementsIdsKey] = ids;

		        list[SenderPlayerIdKey] = playerId;
                target.Model.Connection.Notify((byte)Notification, list, true, false);
		    }
		}

		public NotificationCode Notification
		{
            get { return NotificationCode.ElementsTransferedToTable; }
		}
	}
}
