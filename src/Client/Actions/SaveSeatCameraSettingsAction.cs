/*
 * Only in Setup mode with a setup present, Execute replaces the seat's default camera and saves it
 * to the server under the setup's public id and the seat's color. Completion queues a saved
 * notification; an error logs and queues a failure notification.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class SaveSeatCameraSettingsAction : IAction
    {
        private readonly Seat _seat;
        private readonly CameraSettings _settings;

        public SaveSeatCameraSettingsAction(Seat seat, CameraSettings settings)
        {
            // A null settings value also throws, and the exception names the seat parameter in
            // both cases.
            if (seat == null || settings == null) throw new ArgumentNullException("seat");
	        
            _seat = seat;
            _settings = settings;
        }

        public ActionType Type
        {
            get { return ActionType.UpdateSeatCameraSettings; }
        }

        public void Execute()
        {
			if (_seat.Model == null || _seat.Model.Setup == null || _seat.Model.Mode != ModelMode.Setup)
				return;

			// The camera is assigned before the call and is not restored on error, so the local
			// seat keeps the new settings even if the save fails.
			_seat.DefaultCamera = _settings;

            // The setup's public id is cast to long for the save call.
            var webCall = ((long)_seat.Model.Setup.PublicId).SaveSeatCameraSettings(_seat.Color, _seat.DefaultCamera.ToJson());
            webCall.OnComplete += SaveSeatCameraSettings_OnComplete;
            webCall.OnError += SaveSeatCameraSettings_OnError;
            webCall.Execute();
			
            Config.Instance.Log.DebugFormat("Executing 'SaveSeatCameraSettingsAction'...");
        }

        private void SaveSeatCameraSettings_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Camera settings successfully saved for seat. Seat: '{0}'", _seat.Color);
			
			EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.CameraSaved));
        }

        private void SaveSeatCameraSettings_OnError(object sender, EventArgs e)
        {
            var webCall = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to save camera settings for seat. Seat: '{0}'", _seat.Color), webCall.Error);

			EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.CameraSaveFailed));
        }
    }
}
