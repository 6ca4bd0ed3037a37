/*
 * Watches every WebClientFactory request and queues a SessionLimitsAchievedEvent for the installed
 * model when a response has status 550. Install needs a non-null model and subscribes once, later
 * calls being ignored until Uninstall detaches the handler and clears the model.
 */
using System;

namespace Ralvitra.Client
{
    internal class SessionLimitsHandler
    {
        #region constructors

        public SessionLimitsHandler() 
        {
            this._installed = false;
        }

        #endregion

        #region attributes

        private bool _installed;
        private Model _model;

        #endregion

        #region operations

        public void Install(Model model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // The flag keeps the handler from being subscribed twice, which would queue two events
            // for one response.
            if (!this._installed)
            {
                this._model = model;
                WebClientFactory.Instance.OnAfterRequest += this.OnAfterRequestHandler;
            
                this._installed = true;
            }
        }

        public void Uninstall()
        {
            if (this._installed)
            {
                WebClientFactory.Instance.OnAfterRequest -= this.OnAfterRequestHandler;
                
                this._model = null;
                this._installed = false;
            }
        }

        private void OnAfterRequestHandler(object sender, WebClientFactory.WebClientEventArgs args)
        {
            // Requests without a client, or arriving while no model is set, are ignored.
            if (this._model == null || args.Client == null)
                return;

            // Only the status code is checked; the client's error is not looked at.
            if (args.Client.StatusCode == 550)
            {
                EventManager.Instance.Queue(new Model.Events.SessionLimitsAchievedEvent(this._model));
            }
        }

        #endregion
    }
    
}
