/*
 * Announces that a player has entered the game. Notify sends only the player id. Handle looks the
 * id up among the model's players and queues an entered-game event, ignoring ids that match no
 * player.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class GameEnterNotification : INotificationHandler
	{
	    private const byte SenderPlayerIdKey = 20;

	    private GameEnterNotification(){}

	    public static readonly GameEnterNotification Instance = new GameEnterNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null || player == null) return;
			if (data == null || data.Count == 0) return;

            // The player argument is only null-checked; the entering player comes from the
            // payload.
            var playerId = (int) data[SenderPlayerIdKey];
            var foundPlayer = model.Players.FirstOrDefault(p => p.Id == playerId);

            if (foundPlayer != null)
            {
                EventManager.Instance.Queue(new PlayerEnteredGameEvent(foundPlayer));
            }
        }

        public void Notify(int playerId, Model model)
        {
            // Sends only; no event is queued locally for the entering player.
            if (model != null && model.Connection != null)
            {
                var list = new Hashtable(1);
                list[SenderPlayerIdKey] = playerId;

                model.Connection.Notify((byte)Notification, list, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.PlayerEnterGame; }
        }
    }
}
