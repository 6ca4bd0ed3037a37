/*
 * Confirms the end of a game party for a table, optionally with final scores. This happens only in
 * game, demo game or demo mode; other modes do nothing.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class ConfirmFinishGamePartyAction : BaseGamePartyAction
    {
        private readonly GamePartyScore[] _scores;

        public ConfirmFinishGamePartyAction(Model model, long tableId, GamePartyScore[] scores = null)
            : base(model, tableId, ActionType.ConfirmFinishGame)
        {
            _scores = scores;
        }

        public override void Execute()
        {
            if (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame || _model.Mode == ModelMode.Demo)
            {
                var client = _tableId.ConfirmFinishGameParty(_scores);
                client.OnComplete += ConfirmFinishGameParty_OnComplete;
                client.OnError += ConfirmFinishGameParty_OnError;
                client.Execute();
            }
        }

        /// <summary>
        /// The status is logged null-safely, and the response, which may be null, is handed to
        /// ProccessSucceed.
        /// </summary>
        private void ConfirmFinishGameParty_OnComplete(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            var response = client.Result<ApiResponse>();
            Config.Instance.Log.DebugFormat("Confirm finish game party by table: '{0}', status: '{1}'",
                _tableId, response?.Status);

            this.ProccessSucceed(response);
        }

        /// <summary>
        /// A failure is only logged; nothing is retried or reverted.
        /// </summary>
        private void ConfirmFinishGameParty_OnError(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to confirm finish game party. TableId: '{0}'", _tableId), client.Error);
        }
    }
}
