/*
 * Asks the server to start the game party of one table and folds the reply into the shared model.
 * Execute may raise a load-start event, then sends the request, and the outcome arrives on one of
 * two callbacks. On success the old party status is compared with the returned one to notify
 * listeners. When an awaiting party begins play, the turn timestamp is reset. The new status is
 * then copied onto the current party and turn control is refreshed. On error a load-aborted event
 * is queued so listeners waiting on the load can stop.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class StartGamePartyAction : BaseTableAction, IAction
    {
        /// <summary>
        /// Identifies the table whose party is started; replies that name any other table are not
        /// applied to the model.
        /// </summary>
        protected readonly long TableId;

        public StartGamePartyAction(Model model, long tableId)
            : base(model, false)
        {
            TableId = tableId;
        }

        public virtual ActionType Type
        {
            get { return ActionType.StartGame; }
        }

        public virtual void Execute()
        {
            // Outside game mode a load-start event is queued, and the completion and error
            // handlers later queue the matching loaded or aborted event.
            if (_model.Mode != Services.Model.ModelMode.Game)
                EventManager.Instance.Queue(new ModelLoadStartEvent(_model, _model.CurrentPlayer));

            var webClient = ApiExtension.StartGameParty(TableId);
            webClient.OnComplete += StartGameParty_OnComplete;
            webClient.OnError += StartGameParty_OnError;
            webClient.Execute();
        }

        private void StartGameParty_OnComplete(object sender, EventArgs e)
        {
            var webClient = (IWebClient)sender;
            Config.Instance.Log.DebugFormat("Start game party by table: '{0}'", TableId);

            var response = webClient.Result<ApiResponse>();

            // Without a current party the old status counts as Playing, so a Playing reply then
            // raises no status-changed event at the check below and no turn-time reset.
            var oldStatus = _model.CurrentGame != null && _model.CurrentGame.CurrentParty != null ? _model.CurrentGame.CurrentParty.Status : GamePartyStatus.Playing;
            // A null reply, or one for another table, skips the model update, but the closing
            // events and the turn-control refresh below still run.
            if (response != null && TableId == response.GameTableId)
            {
                ChangeGameStatusNotification.Instance.Notify(_model,
                    oldStatus,
                    response.Status,
                    response.StatusModificationTimeUtc, 0);

                Process(response);

                // When the party moves from Awaiting to Playing and the current player is already
                // making a turn, that turn's start time is reset to now.
                if (oldStatus == GamePartyStatus.Awaiting && response.Status == GamePartyStatus.Playing)
                {
                    if (_model.TurnControl != null && _model.TurnControl.State != null && _model.TurnControl.IsMakingTurn)
                        _model.TurnControl.State.CurrentPlayerModificationTime = DateTime.UtcNow;
                }

                if (_model.CurrentGame != null && _model.CurrentGame.CurrentParty != null)
                {
                    // Copies the server's status and its change time onto the local party, so
                    // later comparisons start from the server's values.
                    _model.CurrentGame.CurrentParty.StatusModificationTimeUtc = response.StatusModificationTimeUtc;
                    _model.CurrentGame.CurrentParty.Status = response.Status;
                }
                EventManager.Instance.Queue(new ModelLoadedEvent(_model, _model.CurrentPlayer));
                if (oldStatus != response.Status)
                    EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame, null));
            }

            Config.Instance.Log.DebugFormat("Model loaded by game table: '{0}'", TableId);
            if (_model.Mode != Services.Model.ModelMode.Game)
                EventManager.Instance.Queue(new ModelLoadedEvent(_model, _model.CurrentPlayer));
            if (_model.CurrentGame != null)
                EventManager.Instance.Queue(new GameStatusChangedEvent(_model.CurrentGame, null));
            _model.UpdateTurnControl(TurnActionSource.Unknown);
        }

        private void StartGameParty_OnError(object sender, EventArgs e)
        {
            var webClient = (IWebClient)sender;
            EventManager.Instance.Queue(new ModelLoadAbortedEvent(_model, _model.CurrentPlayer));
            Config.Instance.Log.Error(string.Format("Failed to start game party. TableId: '{0}'", TableId), webClient.Error);
        }

        // Мы не можем сделать это оповещения в этом месте, так как стадию переключения получаем в пользовательском действии.
        // Если будет необходимо то переделать получения последнего сыгранного пользовательского действия.
        private static void MakeSystemNotification(GamePartyStatus oldStatus, GamePartyStatus newStatus, DateTime modificationTime,
            Player player)
        {
            SystemNotificationCode? systemNotificationCode = null;
            // Maps a status change to a system notification: entering Playing from Unknown,
            // Awaiting or Finished is a start, Playing to Frozen is a pause, and Frozen to Playing
            // is a resume; any other pair queues nothing.
            switch (oldStatus)
            {
                case GamePartyStatus.Unknown:
                case GamePartyStatus.Awaiting:
                case GamePartyStatus.Finished:
                    if (newStatus == GamePartyStatus.Playing)
                        systemNotificationCode = SystemNotificationCode.GameStarted;
                    break;
                case GamePartyStatus.Playing:
                    if (newStatus == GamePartyStatus.Frozen)
                        systemNotificationCode = SystemNotificationCode.GamePaused;
                    break;
                case GamePartyStatus.Frozen:
                    if (newStatus == GamePartyStatus.Playing)
                        systemNotificationCode = SystemNotificationCode.GameResumed;
                    break;
            }
            if (systemNotificationCode == null) return;
            EventManager.Instance.Queue(new SystemNotificationEvent(systemNotificationCode.Value, player, modificationTime));
        }
    }
}
