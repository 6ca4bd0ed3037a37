/*
 * Transfers elements from one seat's hand to another's. Notify sends both seats' position numbers
 * and the element ids, and logs the element names; it changes nothing locally. Handle resolves
 * both seats, removes the ids from the source, adds them to the target, and queues a hand-update
 * event for each seat, the target first.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class ElementsSeatTransferNotification : INotificationHandler
	{
	    private const byte TransferSeatFromKey = 10;
	    private const byte TransferSeatToKey = 20;
	    private const byte ElementsIdsKey = 70;

	    private ElementsSeatTransferNotification(){}

	    public static readonly ElementsSeatTransferNotification Instance = new ElementsSeatTransferNotification();

        /// <summary>
        /// A missing seat or a null id array drops the message before either seat is touched.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null || player == null) return;
		    if (data == null || data.Count == 0) return;

            var fromSeatPosition = (int) data[TransferSeatFromKey];
            var from = model.Seats.FirstOrDefault(a => a.PositionNo == fromSeatPosition);
            if (from == null) return;

            var toSeatPosition = (int)data[TransferSeatToKey];
            var to = model.Seats.FirstOrDefault(a => a.PositionNo == toSeatPosition);
            if (to == null) return;

            var elementsIds = (int[])data[ElementsIdsKey];
		    if (elementsIds == null) return;

            from.RemoveElementsInternal(elementsIds);
            to.AddElementsInternal(elementsIds);

            EventManager.Instance.Queue(new SeatHandUpdatedEvent(to));
		    EventManager.Instance.Queue(new SeatHandUpdatedEvent(from));
		}

		public void Notify(Seat from, Seat to, Element[] elements)
		{
            // An empty elements array is still sent; only null inputs are refused.
            if (from == null || to == null || elements == null) return;

            if (from.Model != null && from.Model.Connection != null)
            {
                var list = new Hashtable(3);
                list[TransferSeatFromKey] = from.PositionNo;
                list[TransferSeatToKey] = to.PositionNo;

                list[ElementsIdsKey] = elements.Select(e => e.Id).ToArray();

                // The names are joined with an apostrophe for the log only; the payload carries
                // ids.
                Config.Instance.Log.DebugFormat("<color=yellow>Transfer elements {0} from seat '{1}' to seat {2}</color>", string.Join("'", elements.Select(e => e.Manifest.ElementName).ToArray()), from.Color, to.Color);

                from.Model.Connection.Notify((byte)Notification, list, true, false);
            }
        }

        public NotificationCode Notification
		{
            get { return NotificationCode.ElementsTransferedToSeat; }
		}
	}
}
