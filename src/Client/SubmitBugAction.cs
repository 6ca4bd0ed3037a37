/*
 * Sends a bug report with a message, detail text and screenshot for the current player, model mode
 * and ContentId. Without a current player or a ContentId nothing is sent and no notification
 * follows. Success and failure both queue the same BugreportSent system notification; only the
 * failure path also logs the client's error.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    internal class SubmitBugAction
    {
        #region attributes

        private readonly Model _model;
        private readonly string _message;
        private readonly string _detail;
        private readonly byte[] _screenshot;

        #endregion

        #region constructors

        public SubmitBugAction(Model model, string message, string detail, byte[] screenshot)
        {
            this._model = model;
            this._message = message;
            this._detail = detail;
            this._screenshot = screenshot;
        }

        #endregion

        #region operations

        public void Execute()
        {
            // The model itself must be non-null; only the player and ContentId are checked.
            if (this._model.CurrentPlayer != null && this._model.ContentId.HasValue)
            {
                Config.Instance.Log.DebugFormat("Sending bug report, message: {0}", this._message);
                var client = ApiExtension.SubmitBug(this._model.CurrentPlayer.Id, this._model.Mode, this._model.ContentId.Value, this._message, this._screenshot, this._detail);
                client.OnComplete += SubmitBug_OnComplete;
                client.OnError += SubmitBug_OnError;
                client.Execute();
            }
        }

        private void SubmitBug_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.Debug("Bug report sent successfuly.");

            EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.BugreportSent));
        }

        private void SubmitBug_OnError(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            Config.Instance.Log.Error("Failed sending bug report.", client.Error);

            // Same code as on success, so this notification alone does not show whether the report
            // arrived.
            EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.BugreportSent));
        }
        #endregion
    }
}
