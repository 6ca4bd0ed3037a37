/*
 * Shared base for actions that change a game party's state through the server. Subclasses
 * implement Execute and can pass the server reply to ProccessSucceed. ProccessSucceed rebuilds the
 * current party from the reply, tells the other players that the status changed and queues a
 * status event.
 */
using System;

namespace Ralvitra.Client.Actions
{
    internal abstract class BaseGamePartyAction : IAction
    {
        protected readonly long _tableId;
        protected readonly Model _model;
        protected readonly ActionType _actionType;

        protected BaseGamePartyAction(Model model, long tableId, ActionType actionType)
        {
            _model = model;
            _tableId = tableId;
            _actionType = actionType;
        }

        #region Implementation of IAction

        public ActionType Type
        {
            get { return _actionType; }
        }

        public abstract void Execute();

        /// <summary>
        /// The old status is read before InitializeParty overwrites the party, so the notification
        /// can carry both the old and the new status.
        /// </summary>
        protected virtual void ProccessSucceed(ApiResponse response)
        {
            // With no current game or party the old status counts as Unknown.
            var oldStatus = _model.CurrentGame != null && _model.CurrentGame.CurrentParty != null ? _model.CurrentGame.CurrentParty.Status : Ralvitra.Services.Model.GamePartyStatus.Unknown;

            // A null reply, a reply for another table or no current game leaves the model
            // untouched and sends nothing.
            if (response != null && _tableId == response.GameTableId && _model.CurrentGame != null)
            {
                _model.CurrentGame.InitializeParty(response.GamePartyId, response.Status, response.StatusModificationTimeUtc, response.Scores);

                // The last argument is passed as 0 from here.
                Notifications.ChangeGameStatusNotification.Instance.Notify(_model, oldStatus, response.Status, response.StatusModificationTimeUtc, 0);

                EventManager.Instance.Queue(new Model.Events.GameStatusChangedEvent(_model.CurrentGame, null));
            }
        }

        /// <summary>
        /// Shape of the server reply that ProccessSucceed reads; GamePartyId may be null.
        /// </summary>
        protected class ApiResponse
        {
            public int GameTableId { get; set; }

            public int? GamePartyId { get; set; }

            public Ralvitra.Services.Model.GamePartyStatus Status { get; set; }

            public DateTime StatusModificationTimeUtc { get; set; }

            public Ralvitra.Services.Model.GamePartyScore[] Scores { get; set; }

            public TurnbasedStateInfo TurnbasedStateInfo { get; set; }
        }

        #endregion
    }
}
