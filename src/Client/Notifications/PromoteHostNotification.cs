/*
 * Moves the host role between players and keeps seats and system messages in step. Handle reads
 * the new host's id and records that id and the display name on the model. It queues seat updates
 * for the new host and for every player who held the role before, plus a host-transfer message for
 * each previous host. Notify sends only the player id, then queues the transfer message and seat
 * updates for the new host and the current player locally.
 */
namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;
    using System.Linq;
    using static Ralvitra.Client.Model.Events;
    using static Ralvitra.Client.Model;
    using Ralvitra.Services.Model;

    /// <summary>
    /// Provides operation 'PromoteHost'.
    /// </summary>
    internal class PromoteHostNotification : INotificationHandler
    {
        private PromoteHostNotification()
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
            if (model == null || player == null || data == null)
                return;           

            // A missing player id makes newHostId null. The model then has no host id and an empty
            // name, no player matches, and only seat updates for previous hosts are queued.
            int? newHostId = data.Contains(ParameterCodes.PlayerId) ? (int?)data[ParameterCodes.PlayerId] : null;
            // Previous hosts are collected before the model changes, and the new host is left out
            // so it is not announced as losing the role.
            var previousHosts = model.Players.Where(p => p.Host && p.Id != newHostId).ToArray();
            model.HostUserId = newHostId;
            // Reset first so the name stays empty when the id matches no player.
            model.HostUserName = "";
            Player newHostPlayer = newHostId.HasValue ? model.Players.FirstOrDefault(p => p.Id == newHostId.Value) : null;
            if (newHostPlayer != null)
            {
                model.HostUserName = newHostPlayer.DisplayName;

                if (newHostPlayer.Seat != null)
                    EventManager.Instance.Queue(new SeatUpdatedEvent(newHostPlayer.Seat));

            }

            foreach (Player p in previousHosts)
            {
                if (p.Seat != null)
                    EventManager.Instance.Queue(new SeatUpdatedEvent(p.Seat));

                if (newHostPlayer != null)
                    EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.HostTransfered, new object[] { newHostPlayer, p }));
            }
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="newHost">Target new host.</param>
        public void Notify(Player newHost)
        {
            // Only a player already flagged as host is announced, so Host must be set before this
            // call.
            if (newHost == null || !newHost.Host)
                return;

            if (newHost.Model != null && newHost.Model.Connection != null)
            {
                // The current player is treated as the one handing over the role, both in the
                // message and in the seat updates.
                var caller = newHost.Model.CurrentPlayer;

                var data = new Hashtable(2)
                {
                    [Notifications.ParameterCodes.PlayerId] = newHost.Id
                };

                newHost.Model.Connection.Notify((byte)this.Notification, data, true);
                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.HostTransfered, new object[] { newHost, caller }));

                EventManager.Instance.Queue(new SeatUpdatedEvent(newHost.Seat));
                EventManager.Instance.Queue(new SeatUpdatedEvent(caller.Seat));

            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.PlayerPromoteToHost;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly PromoteHostNotification Instance = new PromoteHostNotification();
    }
}
