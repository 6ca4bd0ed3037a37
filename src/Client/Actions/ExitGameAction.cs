/*
 * Requests application exit for a player by logging and queuing an ApplicationExitEvent; no other
 * state is changed.
 */
using System;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
	internal class ExitGameAction : IAction
	{
		private readonly Player _player;

		public ExitGameAction(Player player)
		{
			if (player == null)
				throw new ArgumentNullException("player");

			_player = player;
		}

		public ActionType Type
		{
			get { return ActionType.Exit; }
		}

		public void Execute()
		{
			Config.Instance.Log.DebugFormat("Execute ExitGameAction");
			EventManager.Instance.Queue(new ApplicationExitEvent(_player));
		}
	}
}
