/*
 * Synchronises the current party's status. Notify sends the new status, the modification time as
 * ticks, the sender's id and the pause seconds, then queues the system notification locally.
 * Handle validates the message, adjusts turn timing on resume or start, and reloads the model for
 * some transitions. Otherwise it stores the status and time and queues both the system
 * notification and GameStatusChangedEvent. Both paths share MakeSystemNotification, so sender and
 * receivers derive the same system message from the same transition.
 */
using System;
using System.Collections;

using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
	class ChangeGameStatusNotification : INotificationHandler
	{
		public static readonly ChangeGameStatusNotification Instance = new ChangeGameStatusNotification();

		/// <summary>
		/// Raw key 20 carries the sender's player id next to the NotificationParams keys.
		/// </summary>
		private const byte FromPlayerParam = 20;

		private ChangeGameStatusNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			if (model.CurrentGame == null)
				return;

			var party = model.CurrentGame.CurrentParty;
			GamePartyStatus status = (GamePartyStatus)data[NotificationParams.GameStatus];
			// A message whose status equals the current one is dropped, so a repeated notification
			// raises nothing.
			if (party == null || party.Status == status)
				return;

			long modifiedAtTicks = Convert.ToInt64(data[NotificationParams.PartyModificationTime]);

			// Rebuilds the time from the Ticks value that Notify wrote; the DateTime Kind is not
			// transmitted.
			DateTime modifiedAtUtc = new DateTime(modifiedAtTicks);

			int playerId = Convert.ToInt32(data[FromPlayerParam]);
		    Player fromPlayer = model.PlayerById(playerId);

            // Status changes from a player unknown to this model are discarded.
            if (fromPlayer == null)
                return;

			// The StepModified key carries the total pause seconds here; when it is absent the
			// value is 0.
			long pauseTotalSeconds = data.Contains(NotificationParams.StepModified) ? Convert.ToInt64(data[NotificationParams.StepModified]) : 0;

			Config.Instance.Log.DebugFormat("ChangeGameStatusNotification->Handle: status: '{0}'", status);

			// On Frozen to Playing, the accumulated pause total is stored on the turn state.
			if (party.Status == GamePartyStatus.Frozen && status == GamePartyStatus.Playing)
			{
				if (model.TurnControl != null && model.TurnControl.State != null)
					model.TurnControl.State.OnPauseTotalSeconds = pauseTotalSeconds;
			}

			if (model.Mode == ModelMode.Game)
			{
				// When play starts from Awaiting or ReadyCheck and the local player is making a
				// turn, the turn clock restarts at the current UTC time.
				if ((party.Status == GamePartyStatus.Awaiting || party.Status == GamePartyStatus.ReadyCheck) && status == GamePartyStatus.Playing)
				{
					if (model.TurnControl != null && 
						model.TurnControl.State != null &&
						model.TurnControl.IsMakingTurn)
						model.TurnControl.State.CurrentPlayerModificationTime = DateTime.UtcNow;
				}
			}

			switch (status)
			{
				case GamePartyStatus.Unknown:
					return;
				case GamePartyStatus.Playing:
				case GamePartyStatus.Finished:						
					// Moving from Finished, ReadyCheck or Awaiting into Playing or Finished
					// reloads the whole model instead. The status is not assigned and no event is
					// queued from here.
					if (party.Status == GamePartyStatus.Finished || party.Status == GamePartyStatus.ReadyCheck || party.Status == GamePartyStatus.Awaiting)
					{
						model.Reload();
						return;
					}
					break;
			}

			// The old status is captured before assignment so the system notification sees the
			// transition.
			var oldStatus = party.Status;
			party.StatusModificationTimeUtc = modifiedAtUtc;
			party.Status = status;

			MakeSystemNotification(oldStatus, status, modifiedAtUtc, fromPlayer);

			Config.Instance.Log.DebugFormat("ChangeGameStatusNotification->Handle: GameStatusChangedEvent: fromPlayer '{0}'", fromPlayer.Id);

			EventManager.Instance.Queue(new GameStatusChangedEvent(model.CurrentGame, fromPlayer));
		}

        public void Notify(Model model, GamePartyStatus oldStatus, GamePartyStatus newStatus, DateTime modificationTime, long pauseTime = 0)
		{
			if (model == null || model.Connection == null || model.CurrentPlayer == null)
				return;

			Config.Instance.Log.DebugFormat("ChangeGameStatusNotification->Notify: status: '{0}'", newStatus);

			Hashtable data = new Hashtable(3);
            data[NotificationParams.GameStatus] = newStatus;
			data[NotificationParams.PartyModificationTime] = modificationTime.Ticks;
			data[FromPlayerParam] = model.CurrentPlayer.Id;
		    data[NotificationParams.StepModified] = pauseTime;

			model.Connection.Notify((byte) Notification, data, true);

			// The sender queues the same system notification locally that receivers produce in
			// Handle.
			MakeSystemNotification(oldStatus, newStatus, modificationTime, model.CurrentPlayer);
		}

		public NotificationCode Notification
		{
			get { return NotificationCode.GameStatusChanged; }
		}

		/// <summary>
		/// Maps a transition to a system message. Unknown, Awaiting or Finished to Playing gives
		/// GameStarted, and Playing to Frozen gives GamePaused. Frozen or Scoring to Playing gives
		/// GameResumed. Any other pair, such as ReadyCheck to Playing or Playing to Finished,
		/// returns without queuing anything.
		/// </summary>
		private static void MakeSystemNotification(GamePartyStatus oldStatus, GamePartyStatus newStatus, DateTime modificationTime, Player player)
		{
			bool isStarted ;
			switch (oldStatus)
			{
				case GamePartyStatus.Unknown:
				case GamePartyStatus.Awaiting:
				case GamePartyStatus.Finished:
					isStarted = newStatus == GamePartyStatus.Playing;
					break;
				default:
					isStarted = false;
					break;
			}

			Model.SystemNotificationCode? notify;

			if (isStarted)
				notify = Model.SystemNotificationCode.GameStarted;
			else if (oldStatus == GamePartyStatus.Playing && newStatus == GamePartyStatus.Frozen)
				notify = Model.SystemNotificationCode.GamePaused;
			else if ((oldStatus == GamePartyStatus.Frozen || oldStatus == GamePartyStatus.Scoring) && newStatus == GamePartyStatus.Playing)
				notify = Model.SystemNotificationCode.GameResumed;
			else return;

			EventManager.Instance.Queue(new SystemNotificationEvent(notify.Value, player, modificationTime));
		}
	}
}
