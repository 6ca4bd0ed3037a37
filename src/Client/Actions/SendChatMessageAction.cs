/*
 * Execute shows the message locally through a notification first, then sends it to the table's
 * chat under the player's color, but only for plain Message entries. Other entry types are shown
 * locally and never sent. A send error is only logged, and the local entry stays.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	public class SendChatMessageAction : IAction
	{
		private readonly Player _player;
		private readonly long _tableId;
		private readonly string _message;
		private readonly ChatEntryType _type;

	    /// <summary>
	    /// The public constructor always uses Message; only derived classes can pick another entry
	    /// type.
	    /// </summary>
	    public SendChatMessageAction(Player player, long tableId, string message) : this(player, tableId, message, ChatEntryType.Message)
	    {
	    }

        protected SendChatMessageAction(Player player, long tableId, string message, ChatEntryType type)
        {
            _player = player;
            _tableId = tableId;
            _message = message;
	        _type = type;
        }

        public ActionType Type
        {
            get { return ActionType.SendChatMessage; }
        }

		public void Execute()
		{
			// A null player or an empty message neither shows nor sends anything.
			if (_player == null || string.IsNullOrEmpty(_message)) return;

			ChatMessageRecievedNotification.Instance.Notify(_player, _message, _type);

			IWebClient webCall = null;
	        if (_type == ChatEntryType.Message)
	        {
                webCall = _tableId.SendChatMessage(_player.Color, _message);
	        }

            if (webCall != null)
            {
                webCall.OnError += SendChatMessage_OnError;
                webCall.Execute();    
            }
        }

        private void SendChatMessage_OnError(object sender, EventArgs e)
        {
            var webCall = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to send message to chat. TableId: '{0}', message '{1}'.", _tableId, _message), webCall.Error);
        }
	}
}
