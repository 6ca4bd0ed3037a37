/*
 * Passes the turn to the seat of a given color. On a mobile device in hot-seat play it updates the
 * turn state locally. Otherwise it asks the server to set the turn and, on a reply, applies the
 * same update, saves the turn time and sends a pass-turn notification. Both paths reset the pause
 * total, set the current color, stamp the change time, queue a turn update for every seat and
 * queue a turn-passed notice for the new seat.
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
    class PassTurnAction : IAction
    {
        private readonly Model _model;
        private readonly SeatColor _playerColor;
        private readonly int _totalTurnTime;
        
        public PassTurnAction(Model model, SeatColor playerColor, int totalTurnTime = 0)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
            _playerColor = playerColor;
            _totalTurnTime = totalTurnTime;
        }

        public ActionType Type
        {
            get { return ActionType.PassTurn; }
        }

        public void Execute()
        {
            // Requires a model bound to content and a turn state; without either, nothing is
            // logged or sent.
            if (_model == null || _model.ContentId == null) return;
            if(_model.TurnControl == null || _model.TurnControl.State == null)return;
            Config.Instance.Log.Info("Execute PassTurnAction");
            if (Config.Instance.IsMobile && Config.Instance.PlayMode == DemoZone.PlayMode.HotSeat)
            {
                PerformInLocalHotseat();
            }
            else
            {
                var webClient = _model.ContentId.Value.TurnbasedSetTurn(_playerColor);
                webClient.OnComplete += PassTurn_OnComplete;
                webClient.OnError += PassTurn_OnError;
                webClient.Execute();
            }
        }

        private void PerformInLocalHotseat()
        {
            // Clears the pause total for the new turn.
            _model.TurnControl.State.OnPauseTotalSeconds = 0;
            _model.TurnControl.State.CurrentPlayerColor = _playerColor;
            // The change time is taken from the local UTC clock, not from the server.
            _model.TurnControl.State.CurrentPlayerModificationTime = DateTime.UtcNow;

            foreach (var seat in _model.Seats)
                EventManager.Instance.Queue(new Model.Events.UpdateTurnbasedEvent(seat));

            var currentSeat = _model.Seats.FirstOrDefault(s => s.Color == _playerColor);
            // currentSeat is null if no seat has this color; the event is queued anyway.
            EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.TurnPassedToPlayer, currentSeat));
        }

        private void PassTurn_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to pass turn for turnbased with Api. Player color: '{0}'.", _playerColor), webClient.Error);
        }

        private void PassTurn_OnComplete(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            var response = webClient.Result<ApiResponse>();
            Config.Instance.Log.DebugFormat("Execute PassTurnAction Api Complete. Response: {0}", response);
            if(response != null)
            {
                Config.Instance.Log.DebugFormat("Execute PassTurnAction Api Complete. Trying to pass to player with color: {0}", _playerColor);
                if (_model.TurnControl != null && _model.TurnControl.State != null)
                {
                    // Stays -1 when the current player is not the one whose turn is ending, and
                    // the notification then carries -1.
                    long totalTurnTime = -1;
                    // Checked before the state is overwritten below, so CurrentPlayerColor still
                    // names the color giving up the turn.
                    if (_model.CurrentPlayer.Seat != null && _model.CurrentPlayer.Color == _model.TurnControl.State.CurrentPlayerColor)
                    {
                        totalTurnTime = _model.CurrentPlayer.Seat.TurnTimeTotal;
                        // The server's time for this color replaces the seat's total; for example,
                        // a seat at 120 with a reply of 150 for its color sends and stores 150,
                        // and with no entry 120 is sent unchanged.
                        if(response.PlayerTurnTime != null && response.PlayerTurnTime.ContainsKey(_model.CurrentPlayer.Color))
                        {
                            totalTurnTime = response.PlayerTurnTime[_model.CurrentPlayer.Color];
                            Config.Instance.Log.DebugFormat("Execute PassTurnAction Api Complete. new TurnTimeTotal: {0}", totalTurnTime);
                            _model.CurrentPlayer.Seat.TurnTimeTotal = totalTurnTime;
                        }
                    }

                    _model.TurnControl.State.OnPauseTotalSeconds = 0;
                    _model.TurnControl.State.CurrentPlayerColor = _playerColor;
                    _model.TurnControl.State.CurrentPlayerModificationTime = DateTime.UtcNow;

                    foreach (var seat in _model.Seats)
                        EventManager.Instance.Queue(new Model.Events.UpdateTurnbasedEvent(seat));

                    // Sent after the state update, so it carries the new color and change time.
                    PassTurnNotification.Instance.Notify(_model, _model.TurnControl.State, totalTurnTime);
                    var currentSeat = _model.Seats.FirstOrDefault(s => s.Color == _playerColor);

                    EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.TurnPassedToPlayer, currentSeat));
                }
            }
            else
            {
                Config.Instance.Log.WarnFormat("Empty response for pass turn for turnbased. Player color: '{0}'.", _playerColor);
            }
        }

        private class ApiResponse
        {
            public DateTime ModificationTimeUtc { get; set; }

            public System.Collections.Generic.Dictionary<SeatColor, long> PlayerTurnTime { get; set; }
        }
    }
}
