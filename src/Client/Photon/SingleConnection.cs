/*
 * A network-less GameConnection. It is Joined from construction, and Start registers the current
 * player as an online master. Notify routes sendAll messages straight into the local notification
 * handlers instead of transmitting them, and messages without sendAll are discarded. The scoring
 * master is the current player.
 */
using System.Collections;

namespace Ralvitra.Client.Photon
{
	class SingleConnection : GameConnection
	{
		private Model _model;
		private readonly Notifications.NotificationHandlers _handlers;

		public SingleConnection(Model model)
		{
			_model = model;

			_handlers = new Notifications.NotificationHandlers(_model);
			State = ConnectionState.Joined;
		}

		public override void Start()
		{
			if (_model != null)
			{
				var player = _model.CurrentPlayer;
				// Start assumes the model has a CurrentPlayer and joins it using that player's own
				// fields.
				_model.JoinPlayer(player.Id, player.DisplayName, player.AvatarUri, null, Config.Instance.SteamId);
				player.Status = PlayerStatus.Online;
				player.IsMaster = true;
			}

			EventManager.Instance.Raise(new Model.Events.GameConnectionStateChangedEvent(this));
		}

		public override void Stop()
		{
			EventManager.Instance.Raise(new Model.Events.GameConnectionStateChangedEvent(this));
		}

		public override void Close()
		{
			// After Close, Notify with sendAll set passes a null player to the handlers.
			_model = null;
		}

		public override int GetScoringMasterId()
		{
			if (_model != null && _model.CurrentPlayer != null)
				return _model.CurrentPlayer.Id;

			return -1;
		}

		public override void ClearScoringMaster()
		{
		}

		public override bool IsRoomStateChanged()
		{
			return false;
		}

		public override void Notify(byte eventCode, IDictionary data, bool reliable = true, bool sendAll = false)
		{
			// Only sendAll messages reach the handlers, with the current player as sender and the
			// same data dictionary.
			if (sendAll)
			{
				_handlers.Handle(eventCode, _model?.CurrentPlayer, data);
			}
		}

		public override void Service()
		{
		}

		public override void SyncPlayerProperties()
		{
		}
	}
}
