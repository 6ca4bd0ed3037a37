/*
 * Passes the element and animation state straight to the animation notification, with no null
 * checks, no event and no server call.
 */
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class SetElementAnimationStateAction
	{
		private readonly Element _element;
		private readonly ElementAnimationState _state;

	    public SetElementAnimationStateAction(Element element, ElementAnimationState state)
		{
			_element = element;
			_state = state;
		}

		public void Execute()
		{
			SetElementAnimationStateNotification.Instance.Notify(_element, _state);
		}
	}
}
