/*
 * Resets the current game party through the server and reloads the table when the reply matches.
 * On mobile in Demo mode it reloads the table locally and sends no request. Errors are only
 * logged.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class ResetGamePartyAction : BaseGamePartyAction
	{
		public ResetGamePartyAction(Model model, long tableId) 
			: base(model, tableId, ActionType.ResetGame)
		{
		}

		public override void Execute()
		{
			if (Config.Instance.IsMobile && _model.Mode == Services.Model.ModelMode.Demo)
			{
				_model.ReloadCurrentTable();
				return;
			}

			var webClient = ApiExtension.ResetGameParty(_tableId);
			webClient.OnComplete += ResetGameParty_OnComplete;
			webClient.OnError += ResetGameParty_OnError;
			webClient.Execute();
		}

		private void ResetGameParty_OnComplete(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;

			Config.Instance.Log.DebugFormat("Reset game party by table: '{0}'", _tableId);

			var response = webClient.Result<ApiResponse>();
			// A reply for a different table, or arriving with no current game, is ignored. Even a
			// matching reply reloads the table and sends the notification only in Game or DemoGame
			// mode.
			if (response != null && _tableId == response.GameTableId && _model.CurrentGame != null)
			{
				if (_model.Mode == Services.Model.ModelMode.Game || _model.Mode == Services.Model.ModelMode.DemoGame)
				{
					_model.ReloadCurrentTable();
					ResetGamePartyNotification.Instance.Notify(_model, response.StatusModificationTimeUtc);
				}
			}
		}

		private void ResetGameParty_OnError(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			Config.Instance.Log.Error(String.Format("Failed to reset game party. TableId: '{0}'", _tableId), webClient.Error);
		}
	}
}
