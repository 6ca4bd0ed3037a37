/*
 * Loads a table by id from the API for demo use. Execute starts the request; on completion a
 * response whose GameTableId matches sets up the game, is processed by the base class, and then a
 * ModelLoadedEvent is queued. A null or mismatched response ends after the debug log with no
 * event, and errors are only logged.
 */
using System;
using Ralvitra.Client.Actions;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    internal class LoadDemoTableAction : BaseTableAction, IAction
    {
        #region attributes

        private readonly long _tableId;

        #endregion

        #region constructors

        /// <summary>
        /// The reload flag is passed to the base class unchanged.
        /// </summary>
        public LoadDemoTableAction(Model model, long tableId, bool reload = false)
            : base(model, reload)
        {
            this._tableId = tableId;
        }

        #endregion

        #region operations

        /// <summary>
        /// Reports the same action type as LoadTableAction.
        /// </summary>
        public ActionType Type { get { return ActionType.LoadTable; } }

        public void Execute()
        {
            var client = ApiExtension.TableById(this._tableId);
            client.OnComplete += this.Table_OnComplete;
            client.OnError += this.Table_OnError;
            client.Execute();
        }

        private void Table_OnComplete(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;

            Config.Instance.Log.DebugFormat("Loading model by table: '{0}'", this._tableId);

            var response = client.Result<ApiResponse>();

            // Unlike LoadTableAction, a response for another table queues no ModelLoadedEvent.
            if (response != null && response.GameTableId == this._tableId)
            {
                // The game is set up from the response before Process handles the response.
                this.InitializeGame(response);
                this.Process(response);

                Config.Instance.Log.DebugFormat("Model loaded by table: '{0}'", this._tableId);

                EventManager.Instance.Queue(new Model.Events.ModelLoadedEvent(this._model, this._model.CurrentPlayer));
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
