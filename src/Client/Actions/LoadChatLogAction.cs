/*
 * Fetches a table's chat log and queues a chat-log-loaded event holding the messages converted to
 * client chat messages. A failed request still queues that event with an empty array. A null reply
 * only logs an error and queues nothing.
 */
using System;
using System.Linq;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class LoadChatLogAction : IAction 
    {
        private readonly long _tableId;
        private readonly Model _model;

        public LoadChatLogAction(long tableId, Model model)
        {
            _tableId = tableId;
            _model = model;
        }

        public ActionType Type
        {
            get { return ActionType.LoadChatLog; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute LoadChatLogAction");

            // The request is keyed by the table id alone; the model is not sent.
            var webClient = _tableId.LoadChatLog();
            webClient.OnComplete += LoadChatLog_OnComplete;
            webClient.OnError += LoadChatLog_OnError;
            webClient.Execute();
        }

        private void LoadChatLog_OnComplete(object sender, EventArgs e)
        {
            var webClient = (IWebClient)sender;
            var result = webClient.Result<ApiExtension.ChatMessage[]>();

            if (result == null)
            {
                Config.Instance.Log.ErrorFormat("Failed to load chat log. Response is null");
                return;
            }

            Config.Instance.Log.DebugFormat("Chat log successfully loaded");

            Model.ChatMessage[] messages = Adapt(result);
            EventManager.Instance.Queue(new Model.Events.ChatLogLoadedEvent(messages));
        }

        private Model.ChatMessage[] Adapt(System.Collections.Generic.IEnumerable<ApiExtension.ChatMessage> messages)
        {
            // Copies the display name, color, text, UTC timestamp and entry type, then reverses
            // the order, so a reply of messages A, B, C becomes C, B, A.
            return messages.Select(chatMessage => new Model.ChatMessage(chatMessage.UserDisplayName, chatMessage.Color, chatMessage.Message, chatMessage.TimestampUtc, chatMessage.EntryType)).Reverse().ToArray();
        }

        private void LoadChatLog_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to load chat log. TableId: '{0}'.", _tableId), webClient.Error);

            // An empty array rather than null, so handlers get a list they can iterate even after
            // a failure.
            EventManager.Instance.Queue(new Model.Events.ChatLogLoadedEvent(new Model.ChatMessage[0]));
        }
    }
}
