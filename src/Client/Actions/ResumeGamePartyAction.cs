/*
 * Resumes a game party by calling the server's start-party endpoint. On a reply for the same table
 * while a game is loaded, it re-initialises the party from the reply and queues a status-changed
 * event. It copies turn timing into the turn control state when one exists, then notifies with the
 * old and new status. Errors are only logged.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class ResumeGamePartyAction : BaseGamePartyAction
	{
		
		public ResumeGamePartyAction(Model model, long tableId) 
			: base(model, tableId, ActionType.ResumeGame)
		{
		}

		public override void Execute()
		{
			var webClient = ApiExtension.StartGameParty(_tableId);
			webClient.OnComplete += ResumeGameParty_OnComplete;
			webClient.OnError += ResumeGameParty_OnError;
			webClient.Execute();
		}

		private void ResumeGameParty_OnComplete(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;

			Config.Instance.Log.DebugFormat("Resume game party by table: '{0}'", _tableId);

			var response = webClient.Result<ApiResponse>();
			// The old status is read before InitializeParty overwrites it, and defaults when there
			// is no current game. The notification below compares it with the reply's status.
			var oldStatus = _model.CurrentGame != null ? _model.CurrentGame.CurrentParty.Status : default(GamePartyStatus);
			if (response != null && _tableId == response.GameTableId && _model.CurrentGame != null)
			{
				_model.CurrentGame.InitializeParty(response.GamePartyId, response.Status, response.StatusModificationTimeUtc, response.Scores);
				EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame, null));

				// Turn timing is copied only when a turn control state exists. The notification
				// still receives the reply's pause seconds either way.
				if (_model.TurnControl.State != null)
				{
					_model.TurnControl.State.CurrentPlayerModificationTime =
						response.TurnbasedStateInfo.CurrentPlayerModificationTime;
					_model.TurnControl.State.OnPauseTotalSeconds =
						response.TurnbasedStateInfo.OnPauseTotalSeconds;
				}

				ChangeGameStatusNotification.Instance.Notify(_model, oldStatus, response.Status, 
					response.StatusModificationTimeUtc, response.TurnbasedStateInfo.OnPauseTotalSeconds);
			}
		}

		private void ResumeGameParty_OnError(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			Config.Instance.Log.Error(String.Format("Failed to resume game party. TableId: '{0}'", _tableId), webClient.Error);
		}
	}
}
