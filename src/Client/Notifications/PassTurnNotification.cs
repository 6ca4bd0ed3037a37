/*
 * Passes the turn to the seat of a given color. Notify sends a turn time, the state's current
 * color and its modification time in ticks. Handle on a receiver stores the turn time on the seat
 * whose color was current before the update and switches TurnControl to the sent color. It also
 * resets pause time and queues a turn-update event for every seat, plus a TurnPassedToPlayer
 * message for the new seat. Handling needs a TurnControl with a State.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    class PassTurnNotification : INotificationHandler
    {
        PassTurnNotification() {}

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            Config.Instance.Log.InfoFormat("<color=blue>PassTurnNotification. Handle.</color>");
            // Unlike most handlers here, a null player is allowed.
            if (model == null)
                return;
            if (data == null || data.Count == 0)
                return;


            if (model.TurnControl == null || model.TurnControl.State == null)
                return;


            var seatTimer = (long)data[(byte)NotificationParameterCode.SeatTurnTimer];
            // Looked up before CurrentPlayerColor changes, so the timer lands on the seat that
            // held the turn. A zero or negative timer leaves TurnTimeTotal as it was.
            var currentSeat = model.Seats.FirstOrDefault(s => s.Color == model.TurnControl.State.CurrentPlayerColor);
            if (currentSeat != null && seatTimer > 0)
            {
                currentSeat.TurnTimeTotal = seatTimer;
            }

            var playerColor = (SeatColor) data[(byte) NotificationParameterCode.SeatColor];
            var modTime = (long)data[(byte)NotificationParameterCode.SeatStateModificationTime];

            // Pause time restarts at zero for the new turn.
            model.TurnControl.State.OnPauseTotalSeconds = 0;

            model.TurnControl.State.CurrentPlayerColor = playerColor;
            // The modification time is taken from the receiver's own clock.
            model.TurnControl.State.CurrentPlayerModificationTime = System.DateTime.UtcNow; 

            Config.Instance.Log.InfoFormat("<color=blue>PassTurnNotification. Player color '{0}'.", playerColor);

            // Every seat gets an update event, since both the old and the new current seat change.
            foreach (Seat seat in model.Seats)
                EventManager.Instance.Queue(new UpdateTurnbasedEvent(seat));

            var nextSeat = model.Seats.FirstOrDefault(s => s.Color == playerColor);
            
            // No system message is queued when no seat has the new color.
            if (nextSeat != null)
                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.TurnPassedToPlayer, new object[] { nextSeat })); 
        }

        /// <summary>
        /// Handle makes the sent color the current one, so state should already name the seat
        /// receiving the turn. Only the model and its connection are checked before sending.
        /// </summary>
        public void Notify(Model model, TurnbasedStateInfo state, long currentPlayerTurnTime)
        {
            if (model != null && model.Connection != null)
            {


                var parameters = new Hashtable(4);

                parameters[(byte)NotificationParameterCode.SeatTurnTimer] = currentPlayerTurnTime;
                parameters[(byte)NotificationParameterCode.SeatColor] = state.CurrentPlayerColor;
                parameters[(byte)NotificationParameterCode.SeatStateModificationTime] = state.CurrentPlayerModificationTime.Ticks;
                model.Connection.Notify((byte)Notification, parameters, true);
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.TurnPassed;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly PassTurnNotification Instance = new PassTurnNotification();
        #endregion
    }
}
