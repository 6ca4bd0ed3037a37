/*
 * Changes a seat's colour. In setup mode the swap is local: the seat takes the new colour, any
 * seat already holding it takes the old one, and an update event is queued for each. In other
 * modes the request goes to the server only for the host, or for anyone when table settings allow
 * managing players. Seats and players from the reply are then merged back into the model.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using static Ralvitra.Client.Model;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class ChangeSeatColorAction : IAction
    {
        private readonly Seat _seat;
        private readonly SeatColor _newColor;
        /// <summary>
        /// Remembered in the constructor so the reply handler can tell whether the colour really
        /// changed.
        /// </summary>
        private readonly SeatColor _oldColor;

        public ChangeSeatColorAction(Seat seat, SeatColor newColor)
        {
            if (seat == null)
                throw new ArgumentNullException("seat");

            _seat = seat;
            _newColor = newColor;
            _oldColor = seat.Color;
        }

        public ActionType Type
        {
            get
            {
                return ActionType.ChangeSeatColor;
            }
        }

        public void Execute()
        {
            // Ignored when the seat already has the requested colour, or when the model, current
            // player or content id is missing.
            if (_seat.Model == null || _seat.Model.CurrentPlayer == null || _seat.Model.ContentId == null || _seat.Color == _newColor)
                return;

            if (_seat.Model.Mode == ModelMode.Setup)
            {
                var prevColor = _seat.Color;
                // Example: seat A goes from red to blue while seat B is blue, so A ends blue and B
                // ends red. With no seat on blue, only A changes.
                var targetSeat = _seat.Model.Seats.FirstOrDefault(e => e.Color == _newColor);

                _seat.Color = _newColor;
                EventManager.Instance.Queue(new SeatUpdatedEvent(_seat));

                if (targetSeat != null)
                {
                    targetSeat.Color = prevColor;
                    EventManager.Instance.Queue(new SeatUpdatedEvent(targetSeat));
                }
            }
            else if ((_seat.Model.HostUserId == _seat.Model.CurrentPlayer.Id ||
                (_seat.Model.Setup != null && _seat.Model.Setup.TableSettings != null && _seat.Model.Setup.TableSettings.AllowManagePlayers)))
            {
                var client = _seat.Model.ContentId.Value.ChangeSeatColor(_seat.PositionNo, _newColor);
                client.OnComplete += ChangeColor_OnComplete;
                client.OnError += ChangeColor_OnError;
                client.Execute();
            }
        }

        private void ChangeColor_OnError(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to change seat color. Seat: '{0}', newColor {1}", _seat.PositionNo, _newColor), client.Error);
        }

        /// <summary>
        /// On success the model's players and seats are refreshed from the reply. A
        /// player-changed-colour notice is queued only if the seat's colour now differs from the
        /// old one. Turn control is then checked and updated. A null result only logs a warning.
        /// </summary>
        private void ChangeColor_OnComplete(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            var response = client.Result<ApiResponse>();
            if (response != null)
            {
                Config.Instance.Log.DebugFormat("Seat successfully changed color. Seat: '{0}'", _seat.PositionNo);
                if (_seat.Model != null)
                {
                    _seat.Model.MergePlayers(response.Players);
                    _seat.Model.InitializeSeats(response.Seats);
                    if (_seat.Color != _oldColor)
                        EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.PlayerChangedColor, _seat.Model.CurrentPlayer, _newColor, _oldColor));
                    SeatsRefreshedNotification.Instance.Notify(response.Seats, _seat.Model);
                    _seat.Model.TurnControl.CheckPlayerAction();
                    _seat.Model.UpdateTurnControl(TurnActionSource.Player);
                }
            }
            else
                Config.Instance.Log.WarnFormat("Empty response for change seat color request. Seat: '{0}'", _seat.PositionNo);
        }

        private class ApiResponse
        {
            public GameTableSeat[] Seats { get; set; }

            public Extensions.ApiExtension.TablePlayer[] Players { get; set; }
        }
    }
}
