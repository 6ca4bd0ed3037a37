/*
 * Seats the current player at a chosen seat after running a release-elements-by-player action for
 * that player. On a mobile device in hot-seat play it rebuilds every seat locally; otherwise it
 * sends a join request and rebuilds players and seats from the reply. Both paths end by
 * initializing the master client, checking player action and updating turn control, in that order.
 */
using System;
using System.Linq;
using Ralvitra.Services.Model;
using DemoZone = Ralvitra.Services.Model.DemoZone;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class JoinSeatAction : IAction
    {
        private readonly Seat _seat;

        public JoinSeatAction(Seat seat)
        {
            if (seat == null) throw new ArgumentNullException("seat");
            _seat = seat;
        }

        public ActionType Type
        {
            get { return ActionType.JoinSeat; }
        }

        public void Execute()
        {
            // A model bound to content is required, since the request path reads ContentId.Value;
            // without one nothing happens, not even the release.
            if (_seat.Model == null || _seat.Model.ContentId == null) return;

            // Runs synchronously before either join path, so it finishes before the seats change.
            new ReleaseElementsByPlayerAction(_seat.Model, _seat.Model.CurrentPlayer).Execute();

            if (Config.Instance.IsMobile && Config.Instance.PlayMode == DemoZone.PlayMode.HotSeat)
            {
                PerformInLocalHotseat();
            }
            else
            {
                var webClient = _seat.Model.ContentId.Value.JoinSeat(_seat.PositionNo);
                webClient.OnComplete += JoinSeat_OnComplete;
                webClient.OnError += JoinSeat_OnError;
                webClient.Execute();
            }
        }

        private void PerformInLocalHotseat()
        {
            // Builds the same GameTableSeat array the server reply carries, so InitializeSeats is
            // fed the same way on both paths.
            var seats = new System.Collections.Generic.List<GameTableSeat>();
            foreach (var seat in _seat.Model.Seats)
            {
                var newGameTableSeat = new GameTableSeat
                {
                    Cameras = seat.CameraPresets,
                    Color = seat.Color,
                    Elements = seat.Elements.Select(e => e.Id).ToArray(),
                    Position = seat.PositionNo,
                    TurnTimeTotal = seat.TurnTimeTotal
                };
                // Only the seat whose color matches the chosen seat gets the current player's id;
                // PlayerId is not set on the others.
                if (seat.Color == _seat.Color)
                    newGameTableSeat.PlayerId = _seat.Model.CurrentPlayer.Id;
                seats.Add(newGameTableSeat);
            }

            // Merges one fixed local player record into the model before the seats are built.
            _seat.Model.MergePlayers(new ApiExtension.TablePlayer[]
            {
                new ApiExtension.TablePlayer
                {
                    DisplayName = "Host",
                    UserId = 1
                }
            });

            _seat.Model.InitializeSeats(seats.ToArray());
            
            // Looks the seat up again after InitializeSeats and notifies only if it now has a
            // player.
            var seatPlayer = _seat.Model.Seats.FirstOrDefault(s => s.PositionNo == _seat.PositionNo && s.PlayerId != null);
            if (seatPlayer != null)
                JoinSeatNotification.Instance.Notify(seatPlayer);

            _seat.Model.TurnControl.PassTurnTo(_seat.Color, true);
            _seat.Model.InitializeMasterClient();
            _seat.Model.TurnControl.CheckPlayerAction();
            _seat.Model.UpdateTurnControl(TurnActionSource.Unknown);
        }

        private void JoinSeat_OnComplete(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            // A 550 status ends the handler with no logging and no model changes.
            if (webClient.StatusCode == 550) return;

            var response = webClient.Result<ApiResponse>();

            if (response != null)
            {
                Config.Instance.Log.DebugFormat("Seat successfully joined. Seat: '{0}'", _seat.PositionNo);

                if (_seat.Model != null)
                {
                    _seat.Model.MergePlayers(response.Players);
                    _seat.Model.InitializeSeats(response.Seats);

                    // As on the hot-seat path, the notification goes out only if the server's
                    // seats show a player at this position.
                    var seat = _seat.Model.Seats.FirstOrDefault(s => s.PositionNo == _seat.PositionNo && s.PlayerId != null);
                    if (seat != null)
                    {
                        seat.UserTextStatus.Set(null);
                        seat.UserTextStatus.SetUserHistory(null);
                        JoinSeatNotification.Instance.Notify(seat);
                    }

                    // Here the turn passes to the joined seat only in hot-seat play; in other play
                    // modes the turn is not changed.
                    if (Config.Instance.PlayMode == DemoZone.PlayMode.HotSeat)
                        _seat.Model.TurnControl.PassTurnTo(_seat.Color, true);

                    _seat.Model.InitializeMasterClient();
                    _seat.Model.TurnControl.CheckPlayerAction();
                    _seat.Model.UpdateTurnControl(TurnActionSource.Unknown);
                }
            }
            else
            {
                Config.Instance.Log.WarnFormat("Empty response for join seat request. Seat: '{0}'", _seat.PositionNo);
            }
        }

        private void JoinSeat_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to join seat. Seat: '{0}'", _seat.PositionNo), webClient.Error);
        }

        private class ApiResponse
        {
            public GameTableSeat[] Seats { get; set; }
            public Client.Extensions.ApiExtension.TablePlayer[] Players { get; set; }
        }
    }
}
