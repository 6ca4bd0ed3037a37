/*
 * Logs a debug line and queues a go-to-menu event for the model given at construction; the
 * constructor throws on a null model.
 */
using System;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class GoToMenuAction : IAction
    {
        private readonly Model _model;

        public GoToMenuAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("Model");
            _model = model;
        }

        public ActionType Type
        {
            get { return ActionType.GoToMenu; }
        }

        public void Execute()
        {
            if (_model == null) return;

            Config.Instance.Log.DebugFormat("Execute GoToMenuAction");

            EventManager.Instance.Queue(new Model.Events.GoToMenuEvent(_model));
        }
    }
}
