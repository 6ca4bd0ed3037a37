/*
 * Synchronises the seat list, seat occupants and seat colours with arrays sent by another client.
 * Notify packs positions, colours and player ids, one entry per seat with 0 for an empty seat,
 * then updates turn control. Handle walks those parallel arrays in three passes. First it sets
 * each seat's player, adding a seat for any unknown position. Next, when fewer positions arrive
 * than seats exist, it removes seats above the highest sent position. Last it copies colours and
 * queues a colour-change message for occupied seats. A SeatsRefreshedEvent is queued at the end.
 */
namespace Ralvitra.Client.Notifications
{
    using System.Collections;
    using System.Linq;
    using static Ralvitra.Client.Model.Events;
    using static Ralvitra.Client.Model;
    using Services.Model;

    /// <summary>
    /// Provides operation 'Refresh seats'.
    /// </summary>
    internal class SeatsRefreshedNotification : INotificationHandler
    {
        private SeatsRefreshedNotification()
        {
        }

        /// <summary>
        /// Handles the notification from backend.
        /// </summary>
        /// <param name="model">Contains all current objects.</param>
        /// <param name="player">Sender of notification.</param>
        /// <param name="data">Dictionary of parameters.</param>
        public void Handle(Model model, Player player, IDictionary data)
        {
            if(model == null || player == null || data == null || data.Count == 0)
                return;

            // The three arrays are parallel, with index i of each describing one seat, so colours
            // and player ids must be at least as long as positions.
            var positions = (int[])data[ParameterCodes.Position];
            var colors = (SeatColor[])data[ParameterCodes.SeatColor];
            var playersIds = (int[])data[ParameterCodes.PlayerId];

            // update seats in memory
            for (int i = 0; i < positions.Length; ++i)
            {
                int seatPos = positions[i];
                var seat = model.Seats.FirstOrDefault(s => s.PositionNo == seatPos);
                if (seat == null)
                {
                    // When no seat has this position a new one is added; if that fails, the entry
                    // is skipped.
                    seat = model.AddNewSeat();
                    if (seat == null)
                        continue;
                }

                int playerId = playersIds[i];
                // 0 is the value sent for an empty seat and becomes null here.
                seat.PlayerId = playerId == 0 ? (int?)null : playerId;
            }

            var memorySeats = model.Seats.ToArray();
            // Trimming runs only when fewer positions arrive than seats exist. For example, sent
            // {0, 1, 2} against seats 0 to 4 removes seats 3 and 4. toDelete filters the snapshot
            // array, so removing seats from the model does not disturb the loop.
            if (positions.Length < memorySeats.Length)
            {
                var maxPosition = positions.Max();
                var toDelete = memorySeats.Where(s => s.PositionNo > maxPosition);
                foreach (var seat in toDelete)
                    model.RemoveSeat(seat);

                // The snapshot is refreshed so the colour pass does not touch removed seats.
                memorySeats = model.Seats.ToArray();
            }

            for(int i = 0; i < positions.Length; ++i)
            {
                int seatPos = positions[i];
                var seat = memorySeats.FirstOrDefault(s => s.PositionNo == seatPos);
                if (seat == null)
                    continue;
                
                var remoteColor = colors[i];
                // Only changed colours are written, so an unchanged colour queues no message.
                if (seat.Color != remoteColor)
                {
                    if (seat.HasPlayer())
                    {
                        // The arguments are the seat's player, the new colour and the old one,
                        // read before the assignment below.
                        EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.PlayerChangedColor, new object[] { seat.Player, remoteColor, seat.Color }));
                    }                    
                    seat.Color = remoteColor;
                }
            }

            EventManager.Instance.Queue(new SeatsRefreshedEvent(model));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="seats">Target seats.</param>
        public void Notify(GameTableSeat[] seats, Model model)
        {
            if (model != null && model.Connection != null)
            {
                var data = new Hashtable(3)
                {
                    [ParameterCodes.Position] = seats.Select(e => e.Position).ToArray(),
                    [ParameterCodes.SeatColor] = seats.Select(e => e.Color).ToArray(),
                    [ParameterCodes.PlayerId] = seats.Select(e => e.PlayerId == null ? 0 : e.PlayerId.Value).ToArray()
                };

                model.Connection.Notify((byte)this.Notification, data, true);
                // Turn control is updated only on the path that sends.
                model.UpdateTurnControl(TurnActionSource.Unknown);
            }
            else
            {
                // Without a model or connection nothing is sent, and an error is logged instead.
                Config.Instance.Log.ErrorFormat("SeatsRefreshedNotification error! model {0}, connection {1}", model, model?.Connection);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.SeatsRefreshed;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SeatsRefreshedNotification Instance = new SeatsRefreshedNotification();
    }
}
