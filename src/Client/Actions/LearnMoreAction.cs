/*
 * Logs a debug line and queues a learn-more event for the player; because the constructor rejects
 * null, the event always carries a player.
 */
using System;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class LearnMoreAction : IAction
    {
        private readonly Player _player;

        public LearnMoreAction(Player player)
        {
            if (player == null) throw new ArgumentNullException("player");
            _player = player;
        }

        public ActionType Type
        {
            get { return ActionType.LearnMore; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute LearnMoreAction");

            EventManager.Instance.Queue(new Model.Events.LearnMoreEvent(_player));
        }
    }
}
