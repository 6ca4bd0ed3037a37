namespace Ralvitra.Client.Notifications
{
    using System.Collections;

    using static Ralvitra.Client.Model.Events;

    /// <summary>
    /// Provides operation 'Set Afk status'.
    /// </summary>
    internal class SetAfkStatusNotification : INotificationHandler
    {
        private SetAfkStatusNotification()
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
            // The sender must be seated because the event is raised per seat.
            if (model == null || player == null || player.Seat == null)
                return;

            if (data == null || data.Count == 0)
                return;

            Config.Instance.Log.InfoFormat("<color=blue>SetAfkStatusNotification. Handle.</color>");
            // Only the status travels. Receivers apply it to the player who sent the notification.
            var afkStatus = (AfkStatus)data[ParameterCodes.AfkStatus];
            player.AfkStatus = afkStatus;
            EventManager.Instance.Queue(new SetAfkStatusEvent(player.Seat));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="seat">Target seat.</param>
        /// <param name="status">AFK status</param>
        public void Notify(Seat seat, AfkStatus status)
        {
            if (seat == null)
                return;
            // The seat is used only to reach the model's connection. The local player's status is
            // not changed here.
            if (seat.Model != null && seat.Model.Connection != null)
            {
                Config.Instance.Log.InfoFormat("<color=blue>SetAfkStatusNotification. Notify.</color>");
                var data = new Hashtable(1)
                {
                    [ParameterCodes.AfkStatus] = status
                };

                seat.Model.Connection.Notify((byte)this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.SetAfkStatus;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SetAfkStatusNotification Instance = new SetAfkStatusNotification();
    }
}
