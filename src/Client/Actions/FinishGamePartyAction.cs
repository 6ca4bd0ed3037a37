/*
 * Finishes the game party for a table in Game, DemoGame or Demo mode: it may first show the party
 * as Scoring locally, then sends the finish request, logs and forwards the response on success,
 * and on error restores the earlier status.
 */
using System;

using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class FinishGamePartyAction : BaseGamePartyAction
	{
		/// <summary>
		/// Null unless Execute switched the status to Scoring, so the error path rolls back only
		/// what it changed.
		/// </summary>
		private GamePartyStatus? _prevStatus;

		public FinishGamePartyAction(Model model, long tableId)
			: base(model, tableId, ActionType.FinishGame)
		{}

		public override void Execute()
		{
			if (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame || _model.Mode == ModelMode.Demo)
			{
				// The Scoring status is set ahead of the reply only when the setup has a finish
				// mode other than None and a current party exists; the request below is sent in
				// any of the three modes regardless.
				if (_model.Setup != null && _model.Setup.FinishMode != GameFinishMode.None && _model.CurrentGame != null && _model.CurrentGame.CurrentParty != null)
				{
					_prevStatus = _model.CurrentGame.CurrentParty.Status;
					_model.CurrentGame.CurrentParty.Status = GamePartyStatus.Scoring;
					EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame, _model.CurrentPlayer));
				}

				IWebClient client = _tableId.FinishGameParty(null);
				client.OnComplete += FinishGameParty_OnComplete;
				client.OnError += FinishGameParty_OnError;
				client.Execute();
			}
		}

		private void FinishGameParty_OnComplete(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;
			var response = client.Result<ApiResponse>();

			// The response may be null; it is still passed on.
			Config.Instance.Log.DebugFormat("Finish game party by table: '{0}', status: '{1}'", _tableId, response?.Status);
			ProccessSucceed(response);
		}

		/// <summary>
		/// Rolls the party status back to the saved value, if one was saved, and informs listeners.
		/// </summary>
		private void FinishGameParty_OnError(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;

			if (_prevStatus.HasValue && _model.CurrentGame != null && _model.CurrentGame.CurrentParty != null)
			{
				_model.CurrentGame.CurrentParty.Status = _prevStatus.Value;
				EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame, _model.CurrentPlayer));
			}

			Config.Instance.Log.Error(string.Format("Failed to finish game party. TableId: '{0}'", _tableId), client.Error);
		}
	}
}
