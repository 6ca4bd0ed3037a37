/*
 * Keeps an element's visibility flag in step across clients. Notify sends the element id and the
 * new flag without changing local state itself. Handle looks up the element, writes
 * State.IsVisible and queues ElementVisibilityChangedEvent.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
	class ChangeElementVisibilityNotification : INotificationHandler
	{
		public static readonly ChangeElementVisibilityNotification Instance = new ChangeElementVisibilityNotification();

		private ChangeElementVisibilityNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			var id = (int) data[NotificationParams.ElementId];
			var element = model.ElementById(id);
			// Ids that are not known locally are ignored and raise no event.
			if (element == null)
				return;

			// ElementStateInfo marks changes only when the flag actually differs, but the event
			// below is queued either way.
			element.State.IsVisible = (bool)data[NotificationParams.IsVisible];
			Config.Instance.Log.DebugFormat("<color=green>ChangeElementVisibilityNotification. Handle. Element id: '{0}', isVisible {1}</color>", element.Id, element.IsVisible);
			EventManager.Instance.Queue(new ElementVisibilityChangedEvent(element));
		}

		public void Notify(Element element, bool isVisible)
		{
			if (element == null)
				return;

			Config.Instance.Log.DebugFormat("<color=green>ChangeElementVisibilityNotification. Notify. Element id: '{0}', isVisible {1}</color>", element.Id, isVisible);

			if (element.Model != null && element.Model.Connection != null)
			{
				Hashtable data = new Hashtable(2);

				data[NotificationParams.ElementId] = element.Id;
				data[NotificationParams.IsVisible] = isVisible;
				
				element.Model.Connection.Notify((byte)Notification, data, true);
			}
		}

		public NotificationCode Notification
		{
			get { return NotificationCode.ElementVisibilityChanged; }
		}
	}
}
