/*
 * Asks the server to abandon the game party at one table. Once the request succeeds, it logs the
 * result, queues a local abandon event and tells the other players through a notification. Execute
 * only wires the two callbacks and starts the request, so nothing changes locally when the request
 * fails.
 */
using System;
using Ralvitra.Client.Extensions;

namespace Ralvitra.Client.Actions
{
    internal class AbandonGamePartyAction : IAction
    {
        private readonly Model _model;
        private readonly long _tableId;

        public AbandonGamePartyAction(Model model, long tableId)
        {
            _model = model;
            _tableId = tableId;
        }

        public ActionType Type
        {
            get { return ActionType.AbandonGame; }
        }

        public void Execute()
        {
            var client = ApiExtension.AbandonGameParty(_tableId);

            client.OnComplete += AbandonGameParty_OnComplete;
            client.OnError += AbandonGameParty_OnError;

            client.Execute();
        }
        
        /// <summary>
        /// Runs only after the server accepted the request; the event is queued before the
        /// notification goes out.
        /// </summary>
        private void AbandonGameParty_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Abandon game party. TableId: '{0}'", _tableId);

            EventManager.Instance.Queue(new Model.Events.AbandonGameEvent(_model));

            Notifications.AbandonGamePartyNotification.Instance.Notify(_model);
        }

        private void AbandonGameParty_OnError(object sender, EventArgs e)
        {
            // The sender is the web client created in Execute, whose Error carries the failure
            // that gets logged.
            IWebClient client = (IWebClient)sender;

            Config.Instance.Log.Error(string.Format("Failed to abandon game party. TableId: '{0}'", _tableId), client.Error);
        }
    }
}
