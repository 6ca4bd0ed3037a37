/*
 * Watches every request made through WebClientFactory and queues an AuthenticationRequiredEvent
 * for the installed model when a response has status 401 or its error is an
 * UnauthorizedAccessException. Install must run before anything is queued: it stores the model and
 * subscribes once. Uninstall detaches the handler and clears the model, after which Install can be
 * called again.
 */
using System;

namespace Ralvitra.Client
{
    /// <summary>
    /// Handles authorization failures from WebClientFactory
    /// </summary>
    internal class AuthHandler
    {
        #region constructors

        public AuthHandler() 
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
            // for one failed request; a second Install also keeps the first model.
            if (!this._installed)
            {
                this._model = model;
                WebClientFactory.Instance.OnAfterRequest += WebClientFactory_OnOnAfterRequest;
            
                this._installed = true;
            }
        }

        public void Uninstall()
        {
            if (this._installed)
            {
                WebClientFactory.Instance.OnAfterRequest -= WebClientFactory_OnOnAfterRequest;
                
                this._model = null;
                this._installed = false;
            }
        }

        private void WebClientFactory_OnOnAfterRequest(object sender, WebClientFactory.WebClientEventArgs args)
        {
            // Requests that carry no client, or that arrive while no model is set, are ignored.
            if (this._model == null || args.Client == null)
                return;

            // Either a 401 status or an UnauthorizedAccessException error is enough, so a failure
            // reported only as the exception still queues the event.
            if (args.Client.StatusCode == 401 || args.Client.Error is System.UnauthorizedAccessException)
            {
                EventManager.Instance.Queue(new Model.Events.AuthenticationRequiredEvent(this._model));
            }
        }

        #endregion
    }
}
