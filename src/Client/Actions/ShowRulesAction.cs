/*
 * Queues a rules event for the model. The constructor already rejects a null model and the field
 * is readonly, so the check in Execute never returns early.
 */
using System;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
    internal class ShowRulesAction : IAction
    {
        private readonly Model _model;

        public ShowRulesAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("Model");
            _model = model;
        }
		
        public ActionType Type
        {
            get { return ActionType.ShowRules; }
        }

        public void Execute()
        {
            if (_model == null) return;

            Config.Instance.Log.DebugFormat("Execute ShowRulesAction");
            EventManager.Instance.Queue(new ShowRulesEvent(_model));
        }
    }
}
