using System;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    /// <summary>
    /// Changes the away status of the seat's player, with an event and a notification; nothing is
    /// sent to the server here.
    /// </summary>
    internal class SetAfkStatusAction : IAction
    {
        private readonly Seat _seat;
        private readonly AfkStatus _status;

        public SetAfkStatusAction(Seat seat, AfkStatus newStatus)
        {
            if (seat == null) throw new ArgumentNullException("Seat");

            this._seat = seat;
            this._status = newStatus;
        }

        public ActionType Type
        {
            get { return ActionType.SetAfkStatus; }
        }

		public void Execute()
		{
			// No event is raised when the model or its content id is missing.
			if (_seat.Model == null || !_seat.Model.ContentId.HasValue) return;

			Config.Instance.Log.DebugFormat("Execute SetAfkStatusAction");
			if (_seat.Player != null) _seat.Player.AfkStatus = _status;
            EventManager.Instance.Queue(new SetAfkStatusEvent(_seat));
			SetAfkStatusNotification.Instance.Notify(_seat, _status);
		}
    }
}
