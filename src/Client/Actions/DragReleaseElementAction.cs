/*
 * Notifies listeners that a dragged element was released, but only when the element currently
 * allows interaction; no state is changed here.
 */
using System;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class DragReleaseElementAction
	{
		private readonly Element _element;

		public DragReleaseElementAction(Element element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			_element = element;
		}

		public void Execute()
		{
			if (!_element.AbleInteract())
				return;

            DragReleaseEementNotification.Instance.Notify(_element);
		}
	}
}
