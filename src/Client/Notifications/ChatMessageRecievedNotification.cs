/*
 * Relays chat messages between players. Notify queues the message locally first, then sends the
 * display name, colour, text and entry type. Handle rebuilds a ChatMessage from those fields and
 * queues ChatMessageRecievedEvent. No timestamp is sent, so each side stamps the message with its
 * own DateTime.UtcNow.
 */
using System;
using System.Collections;
using static Ralvitra.Client.Model;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	class ChatMessageRecievedNotification : INotificationHandler
	{
		public static readonly ChatMessageRecievedNotification Instance = new ChatMessageRecievedNotification();

		private ChatMessageRecievedNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			String playerDisplayName = (string)data[NotificationParams.PlayerDisplayName];
			String text = (string)data[NotificationParams.Text];
			// Notify stores the colour and entry type as enum values, and they are unboxed back to
			// those enums here.
			SeatColor color = (SeatColor)data[NotificationParams.Color];
			ChatEntryType type = (ChatEntryType)data[NotificationParams.ChatEntryType];

			Config.Instance.Log.DebugFormat("ChatMessageRecievedNotification->Handle: player: '{0}', message: '{1}'", playerDisplayName, text);

			EventManager.Instance.Queue(new ChatMessageRecievedEvent(
				new ChatMessage(playerDisplayName, color, text, DateTime.UtcNow, type)));
		}

		public void Notify(Player player, String message, ChatEntryType type = ChatEntryType.Message)
		{
			// Without a model connection the failure is logged, and the message is neither shown
			// locally nor sent.
			if (player == null || player.Model == null || player.Model.Connection == null)
			{
				Config.Instance.Log.ErrorFormat("Failed to send message. Model is not initialized.");
				return;
			}

			Config.Instance.Log.DebugFormat("ChatMessageRecievedNotification->Notify: player: '{0}', message: '{1}'", player, message);
			
			// The local echo is queued before sending, so the sender's own chat shows the message
			// without receiving it back.
			EventManager.Instance.Queue(new ChatMessageRecievedEvent(new ChatMessage(player.DisplayName, player.Color, message, DateTime.UtcNow, type)));

			Hashtable data = new Hashtable(3);
			data[NotificationParams.PlayerDisplayName] = player.DisplayName;
			data[NotificationParams.Color] = player.Color;
			data[NotificationParams.Text] = message;
			data[NotificationParams.ChatEntryType] = type;

			player.Model.Connection.Notify((byte)Notification, data, true);
		}

		public NotificationCode Notification
		{
			get { return NotificationCode.ChatMessageRecieved; }
		}
	}
}
