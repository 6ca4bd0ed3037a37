/*
 * Singleton handler for the abandon-game notification. Notify sends an empty payload under the
 * AbandonGame code over the model's connection. On receipt, Handle turns that message into a
 * queued NotifyAbandonGameEvent.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Notifications
{
	class AbandonGamePartyNotification : INotificationHandler
	{
		public static readonly AbandonGamePartyNotification Instance = new AbandonGamePartyNotification();

		public bool InProcess { get; private set; }

		private AbandonGamePartyNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			// Messages that arrive before a content id is loaded are dropped without raising an
			// event.
			if (model == null || !model.ContentId.HasValue)
				return;

			EventManager.Instance.Queue(new NotifyAbandonGameEvent(model));
		}


		public void Notify(Model model)
		{
			if (model == null)
				return;

			if (model.Connection != null)
			{
				var data = new Hashtable(3);
				model.Connection.Notify((byte)Notification, data, true);
			}

		}

		public NotificationCode Notification
		{
			get
			{
				return NotificationCode.AbandonGame;
			}
		}
	}
}
