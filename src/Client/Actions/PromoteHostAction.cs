/*
 * Asks the server to make a player the table host and updates the local roster from the reply.
 * Execute sends nothing unless the player's model has a content id. The request runs with
 * completion and error handlers, and failures and empty replies are only logged. On success the
 * player list is merged and the host id is first taken from the reply. It is then replaced by the
 * first merged player flagged Host, whose name is stored and announced.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class PromoteHostAction : IAction
	{
		private readonly Player _player;

		public PromoteHostAction(Player player)
		{
			if (player == null)
				throw new ArgumentNullException("player");

			_player = player;
		}

		public ActionType Type
		{
			get { return ActionType.PromoteToHost; }
		}

		public void Execute()
		{
			if (_player == null || !_player.Model.ContentId.HasValue)
				return;

			var webClient = ApiExtension.PromoteHost(_player.Model.ContentId.Value, _player.Id);
			webClient.OnComplete += PromoteHost_OnComplete;
			webClient.OnError += PromoteHost_OnError;
			webClient.Execute();
		}

		private void PromoteHost_OnComplete(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			var response = webClient.Result<ApiResponse>();

			if (response != null)
			{
				Config.Instance.Log.DebugFormat("Player successfully  promoted to host. PlayerId: '{0}'", _player.Id);

				if (_player.Model != null)
				{
					// The server's answer names the new host, who is then looked up in the merged
					// roster.
					_player.Model.MergePlayers(response.Players);
					_player.Model.HostUserId = response.HostUserId;
					var newHost = _player.Model.Players.FirstOrDefault(a => a.Host);

					// If no merged player has Host set, HostUserId keeps the reply's value,
					// HostUserName is left as it was and no notification is sent.
					if (newHost != null)
					{
						_player.Model.HostUserId = newHost.Id;
						_player.Model.HostUserName = newHost.DisplayName;
						PromoteHostNotification.Instance.Notify(newHost);
					}
				}
			}
			else
				Config.Instance.Log.WarnFormat("Empty response for promote host request. PlayerId: '{0}'", _player.Id);
		}

		private void PromoteHost_OnError(object sender, EventArgs e)
		{
			var webClient = (IWebClient)sender;
			Config.Instance.Log.Error(String.Format("Failed to delegate host. PlayerId: '{0}'", _player.Id), webClient.Error);
		}

		/// <summary>
		/// This is the shape the completed request's result is read into.
		/// </summary>
		private class ApiResponse
		{
			public ApiExtension.TablePlayer[] Players { get; set; }

			public long? HostUserId { get; set; }
		}
	}
}
