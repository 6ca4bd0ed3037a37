/*
 * Moves a player into a seat. Notify sends the seat's position number and the id of the player
 * already set on that seat, then queues camera and took-seat events locally. Handle frees the
 * player's previous seat, assigns the new one and refreshes the model's seat mapping. For a known
 * player it queues seat-update and took-seat events. For an unknown player it loads the player
 * first, attaching the seat-update events to that load, and then re-runs master-client and
 * turn-control setup.
 */
using System.Collections;
using System.Linq;
using Ralvitra.Client.Actions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	internal class JoinSeatNotification : INotificationHandler
	{
	    private const byte SeatPositionKey = 10;
	    private const byte SenderPlayerIdKey = 20;

	    private JoinSeatNotification(){}

	    public static readonly JoinSeatNotification Instance = new JoinSeatNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null) return;

		    Config.Instance.Log.DebugFormat("<color=black>Handle Join Seat notification</color> for player '{0}'.", player.DisplayName);

			if (data == null || data.Count == 0) return;

			var seatPosition = (int) data[SeatPositionKey];
			var playerId = (int)data[SenderPlayerIdKey]; 
            
            // The previous seat is found by player id and the new one by position number, before
            // either is changed.
            var prevPlayerSeat = model.Seats.FirstOrDefault(a => a.PlayerId == playerId);
            var newPlayerSeat = model.Seats.FirstOrDefault(a => a.PositionNo == seatPosition);

            // move player to other seat            
		    if (newPlayerSeat == null || (prevPlayerSeat != null && prevPlayerSeat.PositionNo == newPlayerSeat.PositionNo))
		        return;

		    // The new seat is assigned before the old one is cleared, and UpdatePlayersSeats runs
		    // only after both changes, so it sees the final layout.
		    newPlayerSeat.PlayerId = playerId;
		    if (prevPlayerSeat != null) prevPlayerSeat.PlayerId = null; 
		    model.UpdatePlayersSeats();

            // A player already in the model's list gets the events at once, and only this branch
            // queues the took-seat notice.
            if (model.Players.Any(p => p.Id == playerId))
            {
		        Config.Instance.Log.DebugFormat("<color=green>Join seat notification for seat: {1}: {0}. PlayerId |{2}|</color>", newPlayerSeat.Color, newPlayerSeat.PositionNo, newPlayerSeat.PlayerId);

                EventManager.Instance.Queue(new SeatUpdatedEvent(newPlayerSeat));

		        if (prevPlayerSeat != null)
		        {
		            EventManager.Instance.Queue(new SeatUpdatedEvent(prevPlayerSeat));
                    Config.Instance.Log.DebugFormat("<color=green>\t prev seat: {1}: {0}. PlayerId |{2}|</color>", prevPlayerSeat.Color, prevPlayerSeat.PositionNo, prevPlayerSeat.PlayerId);
		        }

                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.PlayerTookSeat, newPlayerSeat));
            }
            else
            {
                // For an unknown player, the seat-update events are passed to LoadPlayerAction as
                // follow-up actions instead of being queued now; the second one is passed only
                // when there was a previous seat.
                new LoadPlayerAction(model, playerId, 
                    new QueueEventAction(new SeatUpdatedEvent(newPlayerSeat)),
                    prevPlayerSeat != null ? new QueueEventAction(new SeatUpdatedEvent(prevPlayerSeat)) : null)
                .Execute();

                Config.Instance.Log.DebugFormat("<color=black>Handle Join Seat notification <color=yellow>InitializeMasterClient</color></color> for player '{0}'.", player.DisplayName);
                // These two calls run only when this message is about a player not yet in the
                // model.
                model.InitializeMasterClient();
                model.UpdateTurnControl(TurnActionSource.Unknown);
            }
        }


        public void Notify(Seat seat)
        {
            // The seat must already hold a player; Notify reads it from seat.PlayerId and does not
            // set it.
            if (seat == null || !seat.PlayerId.HasValue) return;

            if (seat.Model != null && seat.Model.Connection != null)
            {
                Config.Instance.Log.DebugFormat("<color=white>Notify seat: {1}: {0}. PlayerId |{2}|</color>", seat.Color, seat.PositionNo, seat.PlayerId);

                var list = new Hashtable(3);
                list[SeatPositionKey] = seat.PositionNo;
                list[SenderPlayerIdKey] = seat.PlayerId.Value;

                seat.Model.Connection.Notify((byte)Notification, list, true, false);

                // In hot-seat play, a seat with a saved camera returns to it; every other case
                // uses the seat's default camera event.
                if (Config.Instance.PlayMode == Services.Model.DemoZone.PlayMode.HotSeat)
                {
                    if (seat.LastCamera != null)
                        EventManager.Instance.Queue(new SeatGoToLastCameraEvent(seat));
                    else
                        EventManager.Instance.Queue(new SeatGoToCameraEvent(seat));
                }
                else
                    EventManager.Instance.Queue(new SeatGoToCameraEvent(seat));

                // Local events are queued only when there is a connection to send through.
                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.PlayerTookSeat, seat));
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.SeatJoined; }
        }
    }
}
