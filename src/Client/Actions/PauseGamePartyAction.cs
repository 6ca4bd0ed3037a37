/*
 * Pauses a table's game party by sending a pause request keyed by the table id and passing the
 * reply to ProccessSucceed; a failed request is only logged.
 */
using System;
using Ralvitra.Client.Extensions;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class PauseGamePartyAction : BaseGamePartyAction
    {
        /// <summary>
        /// Fixes the action type to PauseGame and passes the model and table id to the base.
        /// </summary>
        public PauseGamePartyAction(Model model, long tableId)
            : base(model, tableId, ActionType.PauseGame)
        {
        }

        public override void Execute()
        {
            var webClient = _tableId.PauseGameParty();
            webClient.OnComplete += PauseGameParty_OnComplete;
            webClient.OnError += PauseGameParty_OnError;
            webClient.Execute();
        }

        private void PauseGameParty_OnComplete(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.DebugFormat("Pause game party by table: '{0}'", _tableId);
            var response = webClient.Result<ApiResponse>();
            // The reply is passed on as it is, null included, with no check here.
            ProccessSucceed(response);
        }

        private void PauseGameParty_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to pause game party. TableId: '{0}'", _tableId), webClient.Error);
        }
    }
}
