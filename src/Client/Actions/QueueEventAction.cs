/*
 * Wraps a non-null event as an action whose Execute queues it with the shared EventManager.
 */
using System;

namespace Ralvitra.Client.Actions
{
	public class QueueEventAction : IAction
	{
		private readonly Event _event;

		public QueueEventAction(Event @event)
		{
			if (@event == null)
				throw new ArgumentNullException("event");
			_event = @event;
		}

		public ActionType Type
		{
			get { return ActionType.QueueEvent; }
		}

		public void Execute()
		{
			EventManager.Instance.Queue(_event);
		}
	}
}
