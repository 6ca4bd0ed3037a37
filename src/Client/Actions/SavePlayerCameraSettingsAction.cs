/*
 * Execute checks the model, its content id and the preset index, writes the settings into the
 * player's preset array, then picks how to finish by model mode. Demo mode only queues the saved
 * notification, as do Game, DemoGame and Setup when the player has no seat. A seated player in
 * those three modes sends the whole preset array as JSON to the server, which leads to the saved
 * notification on success or a failure notification on error. In any other mode the array is
 * changed and nothing else happens.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    /// <summary>
    /// Stores one camera preset for the current player, or clears it when the settings are null. The
    /// preset array is changed in place before any server call, so the local copy holds the new
    /// settings even if the save fails.
    /// </summary>
    internal class SavePlayerCameraSettingsAction : IAction
    {
        private readonly Player _player;
        private readonly CameraSettings _settings;
        private readonly int _presetIndex;

	    /// <summary>
	    /// Only the player is checked here; the index is validated in Execute and a null settings
	    /// value is stored as is.
	    /// </summary>
	    public SavePlayerCameraSettingsAction(Player player, int idx, CameraSettings settings)
        {
            if (player == null) throw new ArgumentNullException("player");
            
            _player = player;
	        _settings = settings;
	        _presetIndex = idx;
		}

        public ActionType Type
        {
            get { return ActionType.SavePlayerCameras; }
        }

        public void Execute()
        {
			if (_player.Model == null || !_player.Model.ContentId.HasValue)
				return;
				
	        // An index out of range returns silently: with 4 presets, index 4 or -1 leaves the
	        // array untouched.
	        if(_player.CameraPresets == null || _player.CameraPresets.Length <= _presetIndex || _presetIndex < 0)
				return;

	        var presets = _player.CameraPresets;
	        presets[_presetIndex] = _settings;
	        
			if (_player.Model.Mode == ModelMode.Demo)
	        {
				Notify();
			}
			else if(_player.Model.Mode == ModelMode.Game || _player.Model.Mode == ModelMode.DemoGame || _player.Model.Mode == ModelMode.Setup)
			{
				if (_player.Seat == null)
				{
					Notify();
				}
				else
				{
			        // The call carries every preset slot, not just the one changed above.
			        var webCall = _player.Model.ContentId.Value.SavePlayerCameraSettings(presets.ToJson());
			        webCall.OnComplete += SavePlayerCameraSettings_OnComplete;
			        webCall.OnError += SavePlayerCameraSettings_OnError;
			        webCall.Execute();

                    Config.Instance.Log.DebugFormat("Executing 'SavePlayerCameraSettingsAction'...");
				}
			}
        }

		private void Notify()
		{
            // The notification number is one-based: index 0 is reported as 1.
            EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.PlayerCameraSaved, _presetIndex + 1));
		}

        private void SavePlayerCameraSettings_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Camera settings successfully saved for player. Player: '{0}'", _player.DisplayName);

			Notify();
        }

        private void SavePlayerCameraSettings_OnError(object sender, EventArgs e)
        {
            var webCall = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to save camera settings for player. Player: '{0}'", _player.DisplayName), webCall.Error);

            EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.CameraSaveFailed));
        }
    }
}
