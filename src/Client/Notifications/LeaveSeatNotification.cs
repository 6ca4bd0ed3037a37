/*
 * Handles seat-left messages in both directions. Handle runs on a receiving client: it clears the
 * seat at the sent position, refreshes the player–seat links, and queues either a kicked or a
 * left-seat system event along with a seat update. It then recomputes the master client and turn
 * control. Notify sends the same parameter keys over the seat model's connection and queues the
 * matching system event locally, so the sender gets the same message as receivers. Instance is the
 * only object, because the constructor is private.
 */
using System;
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    ///  Class represents seat left notification
    /// </summary>
    class LeaveSeatNotification : INotificationHandler
    {
        /// <summary>
        /// Private, so the shared Instance is the only handler object; NotificationHandlers stores
        /// it under its Notification code.
        /// </summary>
        private LeaveSeatNotification() { }

        #region INotificationHandler Members

        /// <summary>
        /// Reads the SeatPositionNo, SeatPlayerId and IsForced keys through unboxing casts, which
        /// throw if a key is absent. ServerTicks is optional.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
        {            
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            // get data from the notification
            int seatPositionNo = (int)data[(byte)NotificationParameterCode.SeatPositionNo];

            // get seat by the position
            Seat seat = model.Seats.FirstOrDefault(a => a.PositionNo == seatPositionNo);
            // An unknown position ends handling before any model change or event.
            if (seat == null)
                return;

            // update model
            seat.PlayerId = null;
            // Runs before any event is queued, so listeners of those events already see the seat
            // as empty.
            model.UpdatePlayersSeats();
            
            int playerId = (int)data[(byte)NotificationParameterCode.SeatPlayerId];
            // leavingPlayer stays null when the id is not in Players, and the event payload then
            // carries null.
            Player leavingPlayer = model.Players.FirstOrDefault(p => p.Id == playerId); 

            // Uses local UTC time when ServerTicks is absent or zero. Otherwise the sender's tick
            // count becomes a DateTime. For example, ticks taken from DateTime.UtcNow.Ticks in
            // Notify map back to the sender's instant, with Kind Unspecified.
            DateTime serverDateTime = DateTime.UtcNow;
            long serverDTTicks = 0;
            if (data.Contains((byte)NotificationParameterCode.ServerTicks))
                serverDTTicks = (long)data[(byte)NotificationParameterCode.ServerTicks];
            if (serverDTTicks != 0)
                serverDateTime = new DateTime(serverDTTicks);


            Config.Instance.Log.Debug("LeaveSeatNotification: Handle");
            // IsForced picks between two payloads: PlayerKicked carries (player, time) and
            // PlayerLeftSeat carries (seat, player, time).
            bool kicked = (bool)data[(byte)NotificationParameterCode.IsForced];

            EventManager.Instance.Queue(kicked
                                            ? new SystemNotificationEvent(SystemNotificationCode.PlayerKicked,
                                                                          new object[] { leavingPlayer, serverDateTime })
                                            : new SystemNotificationEvent(SystemNotificationCode.PlayerLeftSeat,
                                                                          new object[] { seat, leavingPlayer,
                                                                          serverDateTime }));
            EventManager.Instance.Queue(new SeatUpdatedEvent(seat));

            // Master client and turn control are recomputed last, after the seat is cleared and
            // the events are queued, because the set of seated players has changed.
            model.InitializeMasterClient();
            model.UpdateTurnControl(TurnActionSource.Unknown);
        }

     
        /// <summary>
        /// Sends SeatLeft for the given player. Nothing is sent or queued if the seat, its model or
        /// its connection is null. Unlike Handle, it does not clear the seat's PlayerId.
        /// </summary>
        public void Notify(Seat seat, int targetPlayerId, bool isForced)
        {
            if (seat == null)
                return;

            if (seat.Model != null && seat.Model.Connection != null)
            {                          
                var parameters = new Hashtable(4);
                parameters[(byte)NotificationParameterCode.SeatPositionNo] = seat.PositionNo;                
    
                parameters[(byte)NotificationParameterCode.SeatPlayerId] = targetPlayerId;
                parameters[(byte)NotificationParameterCode.IsForced] = isForced;
                // ServerTicks lets receivers stamp their event with the sender's time instead of
                // their own clock.
                parameters[(byte)NotificationParameterCode.ServerTicks] = DateTime.UtcNow.Ticks;
           
                var serverDateTime = DateTime.UtcNow;
                    
        
                seat.Model.Connection.Notify((byte)Notification, parameters, true);

                // The player is looked up after sending, and a null result still goes into the
                // event payload.
                Player player = seat.Model.PlayerById(targetPlayerId);

                Config.Instance.Log.Debug("LeaveSeatNotification: Notify");
                EventManager.Instance.Queue(isForced
                                                ? new SystemNotificationEvent(SystemNotificationCode.PlayerKicked,
                                                                              new object[] { player, serverDateTime })
                                                : new SystemNotificationEvent(SystemNotificationCode.PlayerLeftSeat,
                                                                              new object[] { seat, player,
                                                                              serverDateTime }));
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.SeatLeft;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly LeaveSeatNotification Instance = new LeaveSeatNotification();
        #endregion
    }
}
