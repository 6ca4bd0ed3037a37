/*
 * Removes the player from a seat. It first runs a release-elements-by-player action for that
 * seat's player, then sends a leave request with the seat position and model mode. On success it
 * rebuilds players and seats from the reply, sends a leave notification if the seat is now empty,
 * and refreshes the master client and turn control.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    class LeaveSeatAction : IAction
    {
        private readonly bool _isForced;
        private readonly bool _isSelf;
        /// <summary>
        /// Not readonly, because a self leave replaces it with the current player's own seat.
        /// </summary>
        private Seat _seat;

        public LeaveSeatAction(bool forced, Seat seat, bool self = false)
        {
            _seat = seat;
            _isForced = forced;
            _isSelf = self;
        }

        public ActionType Type
        {
            get { return ActionType.LeaveSeat; }
        }

        public void Execute()
        {
            Config.Instance.Log.InfoFormat("Leave seat action for seat'{0}'.", _seat.Color);
            // When self is set, the seat passed in only supplies the model; the seat that is left
            // is the one the current player sits in.
            if (_isSelf)
                _seat = _seat.Model.CurrentPlayer.Seat;

            // No request is made when the model is not bound to content or the seat has no player.
            if (_seat.Model.ContentId == null || !_seat.HasPlayer()) return;

            new ReleaseElementsByPlayerAction(_seat.Model, _seat.Player).Execute();

            var webClient = _seat.Model.ContentId.Value.LeaveSeat(_seat.PositionNo, _seat.Model.Mode);
            webClient.OnComplete += LeaveSeat_OnComplete;
            webClient.OnError += LeaveSeat_OnError;
            webClient.Execute();
        }

        private void LeaveSeat_OnComplete(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            var response = webClient.Result<ApiResponse>();

            if (response != null)
            {
                if (_seat.Model != null)
                {
                    Config.Instance.Log.DebugFormat("Seat successfully left. Seat: '{0}', playerId {1}", _seat.PositionNo, _seat.Player.Id);

                    // Read before MergePlayers and InitializeSeats, because the notification needs
                    // the id of the player who was seated.
                    var previousPlayerId = _seat.Player.Id;
                    _seat.Model.MergePlayers(response.Players);
                    _seat.Model.InitializeSeats(response.Seats);

                    // Notifies only when the reply shows this position without a player.
                    if (_seat.Model.Seats.Any(s => s.PositionNo == _seat.PositionNo && s.PlayerId == null))
                        LeaveSeatNotification.Instance.Notify(_seat, previousPlayerId, _isForced);

                    _seat.Model.InitializeMasterClient();
                    _seat.Model.TurnControl.CheckPlayerAction();
                    _seat.Model.UpdateTurnControl(TurnActionSource.Unknown);
                }
            }
            else
            {
                Config.Instance.Log.WarnFormat("Empty response for leave seat request. Seat: '{0}'", _seat.PositionNo);
            }
        }

        private void LeaveSeat_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to leave seat. Seat: '{0}'", _seat.PositionNo), webClient.Error);
        }

        private class ApiResponse
        {
            public GameTableSeat[] Seats { get; set; }
            public Client.Extensions.ApiExtension.TablePlayer[] Players { get; set; }
        }
    }
}
