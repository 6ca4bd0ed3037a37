/*
 * Execute sets the seat's current text status, queues an event and notifies, then sends the seat
 * position, type, index and text to the server. The history in the reply replaces the seat's user
 * history only for User or Unknown statuses. Errors are only logged, and the local status is not
 * rolled back.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class SetTextStatusAction : IAction
	{
		private readonly Seat _seat;
		private readonly TextStatus _status;

		public SetTextStatusAction(Seat seat, TextStatus newStatus)
		{
			if (seat == null) throw new ArgumentNullException("Seat");

			this._seat = seat;
			// A null status becomes an Unknown placeholder with index -1 and no text, which then
			// counts as a user status when the reply arrives.
			this._status = newStatus ?? new TextStatus(){ Type = TextStatusType.Unknown, Idx = -1, Text = null };
		}

		public ActionType Type
		{
			get { return ActionType.SetTextStatus; }
		}

		public void Execute()
		{
			// Without a content id nothing changes locally and nothing is sent.
			if (_seat.Model == null || !_seat.Model.ContentId.HasValue) return;

            _seat.UserTextStatus.Current = _status;
			Config.Instance.Log.DebugFormat("Execute SetTextStatusAction");
            EventManager.Instance.Queue(new TextStatusSetEvent(_seat));
			TextStatusSetNotification.Instance.Notify(_seat, _status);

			var webCall = ApiExtension.SetTextStatus(_seat.Model.ContentId.Value, _seat.PositionNo, _status.Type, _status.Idx, _status.Text);
			webCall.OnComplete += SetTextStatus_OnComplete;
			webCall.OnError += SetTextStatus_OnError;
			webCall.Execute();
		}

		private void SetTextStatus_OnError(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;
			Config.Instance.Log.Error(string.Format("Failed to set text status with Api. Seat: '{0}'.", this._seat.PositionNo), webCall.Error);
		}

		private void SetTextStatus_OnComplete(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;

            var response = webCall.Result<ApiResponse>();
			Config.Instance.Log.DebugFormat("Execute SetTextStatusAction Api Complete. Response: {0}", response);
            
            if (response != null)
            {
                // For any other status type the history in the reply is ignored.
                if (_status.Type == TextStatusType.User || _status.Type == TextStatusType.Unknown)
                    _seat.UserTextStatus.SetUserHistory(response.HistoryTextStatuses);
            }
			else Config.Instance.Log.WarnFormat("Empty response for setting text status. Seat: '{0}'.", _seat.PositionNo);
		}

        /// <summary>
        /// Shape of the reply; only the history list is read.
        /// </summary>
        private class ApiResponse
        {
            public string[] HistoryTextStatuses { get; set; }
        }
    }
}
