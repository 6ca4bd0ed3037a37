/*
 * Sends a friend request for one user id and turns the result into an event. Success queues
 * FriendAddedEvent; failure queues FriendNotAddedEvent and writes an error log entry. Execute only
 * registers the callbacks and starts the request.
 */
using System;
using Ralvitra.Client.Extensions;

namespace Ralvitra.Client.Actions
{
    internal class AddFriendAction : IAction
    {
        private readonly long _userId;

        public AddFriendAction(long userId)
        {
            _userId = userId;
        }

        public ActionType Type
        {
            get { return ActionType.AddFriend; }
        }

        public void Execute()
        {
            var client = ApiExtension.AddFriend(_userId);

            client.OnComplete += AddFriend_OnComplete;
            client.OnError += AddFriend_OnError;

            client.Execute();
        }
        
        private void AddFriend_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("AddFriendAction complete: FriendId: '{0}'", _userId);

            EventManager.Instance.Queue(new Model.Events.FriendAddedEvent(_userId));

        }

        private void AddFriend_OnError(object sender, EventArgs e)
        {
            // The sender is the web client created in Execute; its Error is logged after the
            // failure event is queued.
            IWebClient client = (IWebClient)sender;

            EventManager.Instance.Queue(new Model.Events.FriendNotAddedEvent(_userId));

            Config.Instance.Log.Error(string.Format("Failed to add friend. FriendId: '{0}'", _userId), client.Error);
        }
    }
}
