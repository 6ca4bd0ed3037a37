/*
 * Asks the server to remove a friend and reports the outcome. On success it queues
 * FriendRemovedEvent and on failure FriendNotRemovedEvent, each carrying the user id, and logs the
 * result.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
	internal class RemoveFriendAction : IAction
	{
		private readonly long _userId;

		public RemoveFriendAction(long userId)
		{
			_userId = userId;
		}

		public ActionType Type
		{
			get { return ActionType.RemoveFriend; }
		}

		public void Execute()
		{
			var webClient = ApiExtension.RemoveFriend(_userId);
			webClient.OnComplete += RemoveFriend_OnComplete;
			webClient.OnError += RemoveFriend_OnError;
			webClient.Execute();
		}

		private void RemoveFriend_OnComplete(object sender, EventArgs e)
		{
			Config.Instance.Log.DebugFormat("RemoveFriendAction complete: FriendId: '{0}'", _userId);
			
			EventManager.Instance.Queue(new FriendRemovedEvent(_userId));
		}

		private void RemoveFriend_OnError(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			// The failure event is queued before the error is logged.
			EventManager.Instance.Queue(new FriendNotRemovedEvent(_userId));
			Config.Instance.Log.Error(String.Format("Failed to remove friend. FriendId: '{0}'", _userId), webClient.Error);

		}
	}
}
