/*
 * Shares the current party's scores. Notify serializes them to JSON and sends them reliably.
 * Handle deserializes the received array, replaces the local party's scores and queues a
 * score-changed event. The sending player is neither checked nor used.
 */
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    internal class SyncPlayersScoreNotification : INotificationHandler
    {
        public static readonly SyncPlayersScoreNotification Instance = new SyncPlayersScoreNotification();

        private SyncPlayersScoreNotification()
        {
        }
        
        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null)
                return;

            if (data == null || data.Count == 0)
                return;

            #region Read data
            var scoresData = (string)data[ParameterCode.PlayerScores];
            // The whole score array travels as a single JSON string.
            var scores = Config.Instance.JsonConverter.To<Ralvitra.Services.Model.GamePartyScore[]>(scoresData);
            #endregion

            // Without a current game and party, the scores are parsed but discarded and no event
            // is queued.
            if (model.CurrentGame != null && model.CurrentGame.CurrentParty != null)
            {
                // The received array replaces the old scores as a whole.
                model.CurrentGame.CurrentParty.Scores = scores;

                EventManager.Instance.Queue(new Model.Events.PlayersScoreChangedEvent(model));
            }
        }

        public void Notify(Model model)
        {
            // Nothing is sent unless there is a connection and a current party.
            if (model != null && model.Connection != null && model.CurrentGame != null && model.CurrentGame.CurrentParty != null)
            {
                var input = new Hashtable(2);

                input[ParameterCode.PlayerScores] = Config.Instance.JsonConverter.From(model.CurrentGame.CurrentParty.Scores);
                model.Connection.Notify((byte)Notification, input, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.PlayersScoreChanged; }
        }
    }
}
