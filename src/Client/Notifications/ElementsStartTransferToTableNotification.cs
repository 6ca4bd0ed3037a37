/*
 * Announces that elements are starting to move from a seat to the table. Notify sends the seat's
 * position number, the ids and a player id. Handle checks that the seat exists but changes no
 * state; it only queues a start-transfer event that pairs the resolved player with the ids.
 * ElementsTransferToTableNotification uses the same keys and, unlike this handler, removes the ids
 * from the seat.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class ElementsStartTransferToTableNotification : INotificationHandler
	{
	    private const byte SeatPositionKey = 10;
	    private const byte SenderPlayerIdKey = 20;
	    private const byte ElementsIdsKey = 70;

	    private ElementsStartTransferToTableNotification(){}

	    public static readonly ElementsStartTransferToTableNotification Instance = new ElementsStartTransferToTableNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

		    // The seat is looked up only to validate the message; an unknown position number drops
		    // it.
		    var seatPosition = (int) data[SeatPositionKey];
		    var seat = model.Seats.FirstOrDefault(a => a.PositionNo == seatPosition);
		    if (seat == null) return;

			var elementsIds = (int[])data[ElementsIdsKey];
		    if (elementsIds == null) return;

		    var playerId = (int)data[SenderPlayerIdKey];
		    // A player id that matches no player gives a null player in the event; the message is
		    // not dropped.
		    var foundPlayer = model.Players.FirstOrDefault(p => p.Id == playerId);

            EventManager.Instance.Queue(new ElementsStartTransferToTableEvent(new System.Collections.Generic.KeyValuePair<Player, int[]>(foundPlayer, elementsIds)));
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
			get { return NotificationCode.ElementsStartTransferedToTable; }
        }
    }
}
