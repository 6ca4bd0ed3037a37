/*
 * Base for two-phase notifications that the master client arbitrates. A client sends a request
 * with NotifyMaster. Every receiver runs OnInitialRequest, and the master also runs
 * ResolveNotification; a true result makes the master broadcast an acceptance. Responses carry
 * IsMasterResponse=true and IsAccepted. Accepted ones run OnNotificationAccepted on every
 * receiving client, and rejected ones run OnNotificationRejected only on the requester. The master
 * applies its own response directly, because NotifyResolvedByMaster calls HandleResolvedByMaster
 * after sending.
 */
using System;
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    public abstract class MasterNotificationBase : INotificationHandler
    {
        #region INotificationHandler Members

        /// <summary>
        /// Reads RequesterId and IsMasterResponse through unboxing casts, which throw if either is
        /// absent. IsMasterResponse false means a request; true means the master's answer.
        /// </summary>
        public void Handle(Model model, Player player, IDictionary data)
        {
            Config.Instance.Log.DebugFormat("MNB (all clients): Handle...");
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            int requester = (int)data[(byte)NotificationParameterCode.RequesterId];
            var isMasterResponse = (bool) data[(byte) NotificationParameterCode.IsMasterResponse];

            Config.Instance.Log.DebugFormat("MNB (all clients): Handle, Is Master Response '{0}', reqoested by '{1}', current player '{2}'.", isMasterResponse, requester, model.CurrentPlayer.IsMaster);
            if (!isMasterResponse)
            {
                OnInitialRequest(model, player, data);
                // Only the master resolves; other clients wait for its response.
                if (model.CurrentPlayer.IsMaster)
                {
                    if (ResolveNotification(model, player, data))
                        NotifyResolvedByMaster(model, player, data, true);
                }
            }
            else
            {
                HandleResolvedByMaster(model, player, data);
            }
             
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Runs on every receiving client for each request, before the master resolves it. The
        /// default does nothing.
        /// </summary>
        public virtual void OnInitialRequest(Model model, Player player, IDictionary data) { }

      
        #region HandleResolvedByMaster

        void HandleResolvedByMaster(Model model, Player player, IDictionary data)
        {
            int requester = (int)data[(byte)NotificationParameterCode.RequesterId];
            // A missing IsAccepted value counts as a rejection.
            bool accepted = data[(byte)NotificationParameterCode.IsAccepted] != null
                                ? (bool) data[(byte) NotificationParameterCode.IsAccepted]
                                : false;

            Config.Instance.Log.DebugFormat("MNB (all clients) (requested by '{0}'): HandleResolvedByMaster , accepted '{1}'.", requester, accepted);

            // Accepted answers run everywhere, while rejected ones are applied only on the
            // requester's client and ignored by the rest.
            if (accepted)
            {
                OnNotificationAccepted(model, player, data);
            }
            else if (requester == model.CurrentPlayer.Id)
            {
                OnNotificationRejected(model, player, data);
            }

        }

        #region OnNotificationAccepted

        protected virtual void OnNotificationAccepted(Model model, Player player, IDictionary data) { }

        #endregion

        #region OnNotificationRejected

        protected virtual void OnNotificationRejected(Model model, Player player, IDictionary data) { }

        #endregion

        #endregion

 
        /// <summary>
        /// The default accepts every request. Overrides return false to stop the automatic
        /// acceptance and answer by other means.
        /// </summary>
        protected virtual bool ResolveNotification(Model model, Player player, IDictionary data)
        {
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Notifies the player requested master resolving.
        /// </summary>
        /// <param name="model">
        /// </param>
        /// <param name="data">
        /// </param>
        protected virtual void NotifyMaster(Model model, IDictionary data)
        {
            // Empty data or no connection sends nothing. The request fields are written into the
            // caller's dictionary, so that object is changed in place.
            if (data == null || data.Count == 0)
                return;

            if (model == null || model.Connection == null)
                return;

            data[(byte)NotificationParameterCode.IsMasterResponse] = false;
            data[(byte)NotificationParameterCode.RequesterId] = model.CurrentPlayer.Id;
            Config.Instance.Log.DebugFormat("MNB NotifyMaster: HandleResolvedByMaster , player '{0}'.", model.CurrentPlayer.Id);
            model.Connection.Notify((byte)Notification, data, true, true);
        }

        /// <summary>
        /// Notifies the player requested master resolving.
        /// </summary>
        /// <param name="model">
        /// TThe model.
        /// </param>
        /// <param name="player">
        /// The player.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="accepted">
        /// The accepted.
        /// </param>
        public virtual void NotifyResolvedByMaster(Model model, Player player, IDictionary data, bool accepted)
        {
            // Acts only on the master with a connection. The response reuses the request
            // dictionary, setting IsMasterResponse to true and adding IsAccepted, so every
            // original field goes back out with it.
            if (data == null || data.Count == 0)
                return;

            if (model != null && model.Connection != null && model.CurrentPlayer.IsMaster)
            {

                data[(byte) NotificationParameterCode.IsMasterResponse] = true;
                data[(byte) NotificationParameterCode.IsAccepted] = accepted;

                model.Connection.Notify((byte)Notification, data, true);

                // The master runs the response handling itself right after sending.
                HandleResolvedByMaster(model, player, data);
            }
        }
        #endregion

        /// <summary>
        /// Each derived class must override this; the base getter throws, and NotificationHandlers
        /// reads it when registering handlers.
        /// </summary>
        public virtual NotificationCode Notification
        {
            get
            {
                throw new NotImplementedException("Notification code should be overriden.");
            }
        }
    }
}
