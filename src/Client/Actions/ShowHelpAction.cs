/*
 * Queues a help event for the given player and does nothing else; whatever shows help reacts to
 * that event. A null player throws at construction, so the event always carries a player.
 */
using System;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
    internal class ShowHelpAction : IAction
    {
        private readonly Player _player;

        public ShowHelpAction(Player player)
        {
            if (player == null) throw new ArgumentNullException("player");
            _player = player;
        }
		
        public ActionType Type
        {
            get { return ActionType.Help; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute ShowHelpAction");
            EventManager.Instance.Queue(new ShowHelpEvent(_player));
        }
    }
}
