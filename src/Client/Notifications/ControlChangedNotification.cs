/*
 * Keeps track of which player controls a set of elements. Notify sends the element ids and the
 * controller id, where null releases control, and immediately raises ElementControlEvent locally
 * without setting ControlledBy itself. Handle applies the incoming change to each element unless a
 * lower controller id already holds it. When a lower id takes over an element held locally, local
 * control is aborted first.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using System.Linq;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	class ControlChangedNotification : INotificationHandler
	{
		public static readonly ControlChangedNotification Instance = new ControlChangedNotification();

		private ControlChangedNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			var ids = (int[]) data[NotificationParams.ElementsIdList];
			int? controllerId = (int?) data[NotificationParams.ControllerId];

			var elements = model.ElementsById(ids);
			int myUserId = model.CurrentPlayer.Id;

			foreach (var element in elements)
			{
				// The lower player id wins a conflict. If an element is held by 3, a claim by 5 is
				// skipped. A null controllerId compares false, so a release always applies.
				if (element.ControlledBy != null
					&& element.ControlledBy < controllerId)
					continue;

				// If this player holds the element and a lower id claims it, an AbortControlEvent
				// is queued before ownership moves. A release with null controllerId queues no
				// abort.
				if (element.ControlledBy == myUserId && controllerId < myUserId)
				{
					EventManager.Instance.Queue(new AbortControlEvent(element, player));
				}
                element.ControlledBy = controllerId;
				if (controllerId != null)
					element.LastControlledPlayer = controllerId.Value;
				EventManager.Instance.Queue(new ElementControlEvent(element, player));
			}
		}

		public void Notify(Element[] elements, int? controllerId)
		{
			if (elements == null || elements.Length == 0)
				return;

			var model = Model.Instance;
			if(model == null || model.Connection == null)
				return;

			var data = new Hashtable(2);
			data[NotificationParams.ElementsIdList] = (from element in elements select element.Id).ToArray();
			data[NotificationParams.ControllerId] = controllerId;
			model.Connection.Notify((byte) Notification, data, true);			

			foreach (var element in elements)
			{
				EventManager.Instance.Raise(new ElementControlEvent(element, model.CurrentPlayer));				
			}
		}

		public NotificationCode Notification
		{
			get { return NotificationCode.ElementsControlChange; }
		}
	}
}
