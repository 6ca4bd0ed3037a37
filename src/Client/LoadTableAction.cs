/*
 * Loads a table by id from the API into the model through the base class, always with reload
 * false. A completed request whose GameTableId matches is processed; one for another table is
 * logged as a warning and not applied. A ModelLoadedEvent is queued in both of those cases, while
 * a null response only logs a warning. Failed requests are logged with the client's error.
 */
using System;
using Ralvitra.Client.Actions;
using Ralvitra.Client.Extensions;

namespace Ralvitra.Client
{
    internal class LoadTableAction : BaseTableAction, IAction
    {
        #region attributes

        private readonly long _tableId;

        #endregion

        #region constructors

        /// <summary>
        /// The base class always gets reload false here; LoadDemoTableAction lets the caller
        /// choose.
        /// </summary>
        public LoadTableAction(Model model, long tableId) :
            base(model, false)
        {
            this._tableId = tableId;
        }

        #endregion

        #region operations

        public ActionType Type { get { return ActionType.LoadTable; } }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Loading model by table: '{0}'", this._tableId);

            var client = ApiExtension.TableById(this._tableId);
            client.OnComplete += this.Table_OnComplete;
            client.OnError += this.Table_OnError;
            client.Execute();
        }

        private void Table_OnComplete(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            var response = client.Result<ApiResponse>();

            if (response != null)
            {
                // Data for a different table is never applied to the model.
                if (response.GameTableId == this._tableId)
                {
                    this.Process(response);
                    Config.Instance.Log.DebugFormat("Model loaded by table: '{0}'", response.GameTableId);
                }
                else
                {
                    Config.Instance.Log.WarnFormat("Model loaded by table: GameTableId is different than expected. Received: '{0}' Expected: '{1}'", response.GameTableId, this._tableId);
                }

                // Queued even when the ids differ, so listeners hear of a load although the model
                // was not changed.
                EventManager.Instance.Queue(new Model.Events.ModelLoadedEvent(this._model, this._model.CurrentPlayer));
            }
            else
            {
                Config.Instance.Log.WarnFormat("Model loaded by table: response is empty");
            }
        }

        private void Table_OnError(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to load model by table. Id: '{0}'", this._tableId), client.Error);
        }

        #endregion
    }
}
