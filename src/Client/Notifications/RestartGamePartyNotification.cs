/*
 * Coordinates a game restart across clients. Notify sends the current time as ticks and the
 * current player's id, and in game mode queues a GameChanged message locally. Handle queues the
 * same message on receivers. If the sender has no seat, Handle reloads the table; if the sender is
 * seated, only the master client runs RestartGamePartyAction, and only while InProcess is false.
 * StartProcessTimer sets InProcess, and the timer callback clears it after three seconds, so
 * restart notifications arriving in that window are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ralvitra.Client.Actions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Provides operation 'Restart game party'.
    /// </summary>
    internal class RestartGamePartyNotification : INotificationHandler
    {
        /// <summary>
        /// Flag that is true from StartProcessTimer until the timer fires; Handle skips the restart
        /// action while it is set.
        /// </summary>
        public bool InProcess
        {
            get;
            private set;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so InProcess is cleared off the
        /// thread that set it.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        private RestartGamePartyNotification()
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
            if (model == null || !model.ContentId.HasValue)
                return;

            // The modification date is required; a missing entry makes the long cast throw.
            long modificationTicks = (long)data[Notifications.ParameterCodes.ModificationDate];
            DateTime modificationTime = new DateTime(modificationTicks);
            if (model.Mode == ModelMode.Game)
                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotification, new object[] { player, modificationTime }));

            // A sender without a seat only causes a reload; a seated sender leads the master to
            // restart the game.
            if (player.Seat == null)
            {
                model.ReloadCurrentTable();
            }
            else
            {
                if (!model.CurrentPlayer.IsMaster || InProcess)
                    return;

                new RestartGamePartyAction(model, model.ContentId.Value).Execute();
            }
        }

        public void StartProcessTimer()
        {
            Config.Instance.Log.Debug("RestartGamePartyNotification StartProcessTimer");
            InProcess = true;
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerEndHandler);
            // 3000 ms, after which OnTimerEndHandler stops the timer and clears the flag.
            _timer.Interval = 3000;
            _timer.Enabled = true;
        }

        private void OnTimerEndHandler(object source, System.Timers.ElapsedEventArgs e)
        {
            Config.Instance.Log.Debug("RestartGamePartyNotification OnTimedEvent");
            // Disabling first stops further Elapsed calls, since this timer repeats each interval
            // by default.
            _timer.Enabled = false;
            // A new delegate for the same method and instance compares equal, so this removes the
            // one attached in StartProcessTimer.
            _timer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimerEndHandler);
            InProcess = false;
        }

        public void Notify(Model model)
        {
            if (model == null)
                return;

            if (model.Connection != null)
            {
                var data = new Hashtable(3)
                {
                    [Notifications.ParameterCodes.ModificationDate] = DateTime.Now.Ticks,
                    [Notifications.ParameterCodes.PlayerId] = model.CurrentPlayer.Id
                };

                model.Connection.Notify((byte)this.Notification, data, true);

                if (model.Mode == ModelMode.Game)
                    EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotification, new object[] { model.CurrentPlayer, DateTime.Now }));      
            }
        }

        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.RestartGame;
            }
        }

        /// <summary>
        /// Gets SystemNotification type.
        /// </summary>
        public SystemNotificationCode SystemNotification
        {
            get
            {
                return SystemNotificationCode.GameChanged;
            }
        }
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly RestartGamePartyNotification Instance = new RestartGamePartyNotification();
    }
}
