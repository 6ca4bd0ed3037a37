/*
 * Propagates which player is the room's master. Notify sends the new master's player id. Handle
 * clears IsMaster on every known player, sets it on the player with that id, and recomputes turn
 * control. If the id is unknown, every player ends with IsMaster false and turn control is not
 * updated.
 */
using System.Collections;
using System.Linq;

namespace Ralvitra.Client.Notifications
{
    class MasterChangedNotification : INotificationHandler
    {
        MasterChangedNotification()
        {

        }
        #region INotificationHandler Members

        /// <summary>
        /// Handle an incoming notification from another room member.
        /// </summary>
        /// <param name="model">
        ///  The model instance, that currently active.
        /// </param>
        /// <param name="player">
        /// Remote player who is making changes.
        /// </param>
        /// <param name="data">
        /// Notification data.
        /// </param>
        public void Handle(Model model, Player player, IDictionary data)
        {
           
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            int newMasterId = (int)data[(byte)NotificationParameterCode.PlayerId];

            // All flags are cleared first, so at most one player is master after handling.
            foreach (Player p in model.Players)
                p.IsMaster = false;

            Player newMaster = model.PlayerById(newMasterId);


            if (newMaster != null)
            {
                newMaster.IsMaster = true;


                // Turn control is refreshed only when a matching master was found.
                model.UpdateTurnControl(TurnActionSource.Unknown);
            }

            // newMaster is logged even when null, which marks an unknown id.
            Config.Instance.Log.DebugFormat("<color=orange>MasterChangedNotification: newMasterId {0}, newmaster {1} </color>", newMasterId, newMaster);
        }

        #endregion

        #region Methods

        
        /// <summary>
        /// Makes no local change; the IsMaster flags are only updated in Handle. Nothing is sent
        /// without a model and connection.
        /// </summary>
        public void Notify(Model model, int masterId )
        {
            if (model == null || model.Connection == null)
                return;
            
            var parameters = new Hashtable(1);
            parameters[(byte)NotificationParameterCode.PlayerId] = masterId;

            model.Connection.Notify((byte)Notification, parameters, true, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.MasterChanged;
            }
        }

        /// <summary>
        /// The singleton class instance.
        /// </summary>
        public static readonly MasterChangedNotification Instance = new MasterChangedNotification();

        #endregion
    }
}
