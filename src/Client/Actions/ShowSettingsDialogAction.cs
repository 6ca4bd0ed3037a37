/*
 * Raises, rather than queues, a settings dialog event for the model, and only when the model has a
 * content id. Nothing is saved or sent here; Type is virtual so a derived action can report
 * another type.
 */
using System;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
    internal class ShowSettingsDialogAction : IAction
    {
		private readonly Model _model;
		protected bool Publish = false;

	    public ShowSettingsDialogAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("model");
			_model = model;
        }
		
        public virtual ActionType Type
        {
            get { return ActionType.ShowSettingsDialog; }
        }

        public void Execute()
        {
			if (!_model.ContentId.HasValue) return;

	        Config.Instance.Log.DebugFormat("Show settings dialog.");

            EventManager.Instance.Raise(new ShowSettingsDialogEvent(_model));
        }
    }
}
