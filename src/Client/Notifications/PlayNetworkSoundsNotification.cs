/*
 * Tells other clients to play a named sound, optionally tied to elements. Notify sends the alias,
 * the elements' ids (null when no elements are given) and the current player's id; it queues
 * nothing locally. Handle on a receiver resolves the sender from UpdaterId and queues
 * NetworkSoundsPlayedEvent with the alias and ids. Unknown senders and empty aliases are skipped.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
    class PlayNetworkSoundsNotification : INotificationHandler
    {
        PlayNetworkSoundsNotification() { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            // UpdaterId, not the player argument, names the player reported in the event.
            var mover = model.PlayerById((int)data[(byte)NotificationParameterCode.UpdaterId]);
            if (mover == null)
                return;

            string alias = (string)data[(byte)NotificationParameterCode.SoundAlias];
            var elementIds = (int[])data[(byte)NotificationParameterCode.ElementIds];

            // An empty alias is dropped silently. elementIds may be null and is passed on
            // unchanged.
            if (!string.IsNullOrEmpty(alias))
            {
                EventManager.Instance.Queue(
                    new NetworkSoundsPlayedEvent(alias, elementIds, mover));

            }
        }

        public void Notify(Model model, string alias, Element[] elements)
        {
            // Without an alias nothing is sent. A null element array is allowed and becomes a null
            // id array.
            if (string.IsNullOrEmpty(alias))
                return;

            if(model != null)
            {
                int[] elIds = null;
                if (elements != null)
                    elIds = elements.Select(e => e.Id).ToArray();
                

                if (model.Connection != null)
                {
                    var parameters = new Hashtable(3);
                    parameters[(byte)NotificationParameterCode.SoundAlias] = alias;
                    parameters[(byte)NotificationParameterCode.ElementIds] = elIds;
                    parameters[(byte)NotificationParameterCode.UpdaterId] = model.CurrentPlayer.Id;
                    model.Connection.Notify((byte)Notification, parameters, true);
                }
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.NetworkSoundsPlayed;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly PlayNetworkSoundsNotification Instance = new PlayNetworkSoundsNotification();
        #endregion
    }
}
