/*
 * Relays that elements moved through a hidden area. Notify sends only the ids. Handle queues one
 * hidden-area transfer event for each id found in the model and changes no state itself.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class HiddenAreaElementsTransferNotification : INotificationHandler
	{
	    private const byte ElementsIdsKey = 70;

	    private HiddenAreaElementsTransferNotification(){}

	    public static readonly HiddenAreaElementsTransferNotification Instance = new HiddenAreaElementsTransferNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
		    Config.Instance.Log.DebugFormat("<color=yellow>Handle hidden area elements transfer</color>");

			if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

            var elementsIds = (int[])data[ElementsIdsKey];
            if (elementsIds == null)
                return;

		    // Unknown ids are skipped one at a time, so a partly out-of-date list still raises
		    // events for the known elements.
		    foreach (var elementId in elementsIds)
		    {
		        var element = model.ElementById(elementId);
                if(element != null)
                    EventManager.Instance.Queue(new HiddenAreaElementTransferEvent(element));
            }
            
		}

		/// <summary>
		/// Only the ids go into the payload; the playerId argument is not sent.
		/// </summary>
		public void Notify(Model model, int[] ids, int playerId)
		{
            if (model == null || ids == null) return;

		    if (model.Connection != null)
		    {
		        var list = new Hashtable(3);
		        list[ElementsIdsKey] = ids;

		        model.Connection.Notify((byte)Notification, list, true, false);
		    }
		}

		public NotificationCode Notification
		{
            get { return NotificationCode.HiddenAreaElementsTransfer; }
		}
	}
}
