/*
 * Restarts a game party. A player who is not master only sends the restart notification. A master
 * proceeds unless a restart is already in progress, then starts the process timer and branches on
 * mode. Demo replays the stored LastResponse and queues model-loaded and status events. DemoGame
 * finishes the party and chains a fresh start once the finish arrives. Other modes fall back to
 * the inherited start.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class RestartGamePartyAction : StartGamePartyAction
	{
		public RestartGamePartyAction(Model model, long tableId) 
			: base(model, tableId)
		{
		}

		public override ActionType Type
		{
			get { return ActionType.RestartGame; }
		}

		public override void Execute()
		{
			Config.Instance.Log.DebugFormat("Execute RestartGamePartyAction | CurrentPlayer.IsMaster <color=red>{0}</color> | is _inProcess <color=red>{1}</color>", _model.CurrentPlayer.IsMaster, RestartGamePartyNotification.Instance.InProcess);

			if (!_model.CurrentPlayer.IsMaster)
			{
				RestartGamePartyNotification.Instance.Notify(_model);
				return;
			}

			// Requests made while a restart is in progress are dropped silently.
			if (RestartGamePartyNotification.Instance.InProcess)
			    return;

			RestartGamePartyNotification.Instance.StartProcessTimer();

			if (_model.Mode == Services.Model.ModelMode.Demo)
			{
			    // In Demo mode with no stored response, only the timer has started and nothing
			    // else happens.
			    if (LastResponse != null)
			    {
			        Config.Instance.Log.DebugFormat("Restart game party by table: '{0}'", TableId);
			        Process(LastResponse);

			        Config.Instance.Log.DebugFormat("Model loaded by game party: '{0}'", TableId);
			        EventManager.Instance.Queue(new ModelLoadedEvent(_model, _model.CurrentPlayer));
			        if (_model.CurrentGame != null)
			            EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame));
			    }
			}
			else if (_model.Mode == Services.Model.ModelMode.DemoGame)
			{
				RestartDemoGame();
			}
			else
			{
				base.Execute();
			}
		}

		private void RestartDemoGame()
		{
			// The processor is subscribed before the finish action runs, so the status change that
			// finishing causes reaches it. That change then triggers the chained start.
			EventManager.Instance.Subscribe(new GameStatusChangedProcessor(new StartGamePartyAction(_model, TableId)), Model.Events.GameStatusChanged);
			new ConfirmFinishGamePartyAction(_model, TableId).Execute();
		}
		
		private class GameStatusChangedProcessor : EventProcessor<Game>
		{
			private readonly IAction _chainedAction;

			public GameStatusChangedProcessor(IAction chainedAction)
			{
				_chainedAction = chainedAction;
			}

			/// <summary>
			/// Returns true for every event. Events whose party is not Finished leave the processor
			/// subscribed; the first Finished one runs the chained action once and unsubscribes.
			/// </summary>
			public override bool Process(Event<Game> e)
			{
				if (e.Args.CurrentParty != null && e.Args.CurrentParty.Status == GamePartyStatus.Finished)
				{
					if (_chainedAction != null)
						_chainedAction.Execute();
					EventManager.Instance.Unsubscribe(this);
				}
				
				return true;
			}
		}
	}
}
