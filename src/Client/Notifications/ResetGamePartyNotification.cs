/*
 * Announces a table reset and reloads the table. Notify sends the modification time as ticks and
 * the current player's id. In game mode it also queues a GameRestarted message locally. Handle, on
 * receivers, queues the same message with the sender and the rebuilt time when in game mode, then
 * reloads the current table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Provides operation 'Reset game party'.
    /// </summary>
    internal class ResetGamePartyNotification : INotificationHandler
    {
        public bool InProcess
        {
            get;
            private set;
        }

        private ResetGamePartyNotification()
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
            // A model without a content id ignores the reset entirely, including the reload.
            if (model == null || !model.ContentId.HasValue)
                return;
            if (model.Mode == ModelMode.Game)
            {
                // Ticks travel as a long and are rebuilt into a DateTime; the tick count survives,
                // but the DateTimeKind is not carried, so the result is Unspecified.
                long modificationTicks = (long)data[Notifications.ParameterCodes.ModificationDate];
                DateTime modificationTime = new DateTime(modificationTicks);
                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotification, new object[] { player, modificationTime }));
            }

            // The reload happens in every mode, not only in Game.
            model.ReloadCurrentTable();
        }

        public void Notify(Model model, DateTime modificationTime)
        {
            if (model == null)
                return;

            if (model.Connection != null)
            {
                Config.Instance.Log.DebugFormat("ResetGamePartyNotification->Notify");
                var data = new Hashtable(3)
                {
                    [Notifications.ParameterCodes.ModificationDate] = modificationTime.Ticks,
                    [Notifications.ParameterCodes.PlayerId] = model.CurrentPlayer.Id
                };

                model.Connection.Notify((byte)this.Notification, data, true);
            
                // The sender queues its own message after sending, only in game mode, with the
                // time it was given.
                if (model.Mode == ModelMode.Game)
                    EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotification, new object[] { model.CurrentPlayer, modificationTime }));      
            }
        }

        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ResetGame;
            }
        }

        /// <summary>
        /// Gets SystemNotification type.
        /// </summary>
        public SystemNotificationCode SystemNotification
        {
            get
            {
                return SystemNotificationCode.GameRestarted;
            }
        }
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly ResetGamePartyNotification Instance = new ResetGamePartyNotification();
    }
}
