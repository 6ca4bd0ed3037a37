/*
 * Synchronises turn-based step switches. Notify sends the new step index, a modified flag and the
 * requesting player's id through the master notification path. OnNotificationAccepted applies an
 * accepted switch to the turn control and queues events that refresh the turn-based view.
 */
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    internal class SwitchStepNotification : MasterNotificationBase
    {
        public static readonly SwitchStepNotification Instance = new SwitchStepNotification();

        private SwitchStepNotification()
        {
        }

        protected override void OnNotificationAccepted(Model model, Player player, IDictionary data)
        {
            // The player must have a seat and the model a turn-control state; otherwise the
            // message is dropped.
            if (model == null || player == null || player.Seat == null)
                return;

            if (data == null || data.Count == 0)
                return;

            if (model.TurnControl == null || model.TurnControl.State == null)
               return;

            #region Read data
            int initiator = (int)data[ParameterCode.PlayerExternalId];
            var stepNumber = (int)data[ParameterCode.StepNumber];
            bool modified = (bool)data[ParameterCode.IsModified];
            #endregion

            // The source is Player when the initiator is this client's player and ServerAction
            // otherwise, so a switch echoed back to its requester is treated as the player's own.
            model.TurnControl.SwitchStepInternal(stepNumber, modified, initiator == model.CurrentPlayer.Id 
                ? TurnActionSource.Player 
                : TurnActionSource.ServerAction);

            // One mode-change notice is queued, then one update event per seat.
            EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.TurnbasedModeChanged));

            foreach (var seat in model.Seats) 
                EventManager.Instance.Queue(new Model.Events.UpdateTurnbasedEvent(seat));
        }

        /// <summary>
        /// The step index, the modified flag and the initiator (the requesting player) are sent.
        /// </summary>
        public void Notify(Model model, TurnbasedStateInfo state, bool modified = false)
        {
            if (model != null && model.Connection != null)
            {
                var input = new Hashtable(4);

                // Only the current step index is taken from the state.
                input[ParameterCode.StepNumber] = state.CurrentStepIdx;
                input[ParameterCode.IsModified] = modified;
                input[ParameterCode.PlayerExternalId] = model.CurrentPlayer.Id;

                // Sent through NotifyMaster rather than straight over the connection.
                NotifyMaster(model, input);
            }
        }

        public override NotificationCode Notification
        {
            get { return NotificationCode.StepSwitched; }
        }

    }
}
