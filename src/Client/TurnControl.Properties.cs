/*
 * Holds a table's turn-based state and the queries and commands built on it: whether turn control
 * applies, whose turn it is, switching steps and passing the turn. Commands that change the shared
 * game run action objects. SwitchStepInternal applies a step locally. The turn holder is tracked
 * as a seat color in State, and turn order follows seats sorted by PositionNo.
 */
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.DemoZone;

namespace Ralvitra.Client
{
    public partial class TurnControl
    {
        internal Model Model { get; private set; }

        public TurnbasedMode Mode { get; private set; }
        public TurnbasedStepInfo CurrentStep { get; private set; }
        public TurnbasedStateInfo State { get; private set; }

        public bool IsAllowed
        {
            get
            {
                // Needs at least two seats. Setup, Preview and Demo modes block turn control
                // unless the play mode is hot seat.
                return Model != null && Model.Seats != null && Model.Seats.Count() > 1 && ((Model.Mode != ModelMode.Setup && Model.Mode != ModelMode.Preview && Model.Mode != ModelMode.Demo) || Config.Instance.PlayMode == PlayMode.HotSeat);
            }
        }

        public bool IsMakingTurn
        {
            // A color of Unknown means nobody holds the turn.
            get { return IsAllowed && CurrentStep != null && CurrentStep.TurnControlType == TurnControlType.TurnByTurn && State.CurrentPlayerColor != SeatColor.Unknown; }
        }

        public bool IsMakingTurnCurrent
        {
            get { return IsPlayerMakingTurn(Model.CurrentPlayer); }
        }

        public bool ExtendedActionsAvailable
        {
            get { return false; }
        }

        public bool HostActionsAvailable
        {
            // The current player must be seated. Access is then granted to the host, in Demo or
            // DemoGame mode, or when the table settings allow managing turns.
            get { return Model.CurrentPlayer != null && Model.CurrentPlayer.Seat != null && ( !( (!Model.CurrentPlayer.Host) && Model.Mode != ModelMode.Demo && Model.Mode != ModelMode.DemoGame ) || Model.Setup.TableSettings.AllowManageTurnbased); }
        }

        public bool ShowTurnTime
        {
            get { return CurrentStep != null && CurrentStep.TurnControlType == TurnControlType.TurnByTurn && CurrentStep.TurnByTurnControl != null; }
        }

        public bool MoreThanOneSeat
        {
            get
            {
                Seat[] seats = Model.Seats.Where(s => s.HasPlayer()).ToArray();

                return seats.Length > 1;
            }
        }

        
        public bool MoreThanOneOnline
        {
            get
            {
                // Only occupied seats whose player is online are counted; one or zero gives false.
                Seat[] seats = Model.Seats.Where(s => s.HasPlayer() && s.Player.IsOnline).ToArray();

                return seats.Length > 1;
            }
        }

        public bool IsPlayerMakingTurn(Player player)
        {
            return IsAllowed && CurrentStep != null && player.Seat != null && CurrentStep.TurnControlType == TurnControlType.TurnByTurn && player.Seat.Color == State.CurrentPlayerColor;
        }

        /// <summary>
        /// Returns null when turn control is not allowed, otherwise the step names in setup order.
        /// </summary>
        public string[] GetStepTittles()
        {
            if (!IsAllowed)
                return null;

            return Model.Setup.TurnbasedInfo.Steps.Select(s => s.Name).ToArray();
        }

        public int? CurrentStepIndex
        {
            get { return State == null ? null : State.CurrentStepIdx; }
        }

        public void SwitchStep(int stepIdx, bool modified = false)
        {
            new SwitchStepAction(Model, stepIdx, modified).Execute();
        }

        internal void SwitchStepInternal(int stepIdx, bool modified = false, TurnActionSource actionType = TurnActionSource.Unknown)
        {
            // Ignores an index past the end of the step list. For example, with 3 steps, index 3
            // gives 3 < 4 and returns.
            if (Model == null || Model.Setup == null || Model.Setup.TurnbasedInfo == null || Model.Setup.TurnbasedInfo.Steps.Length < stepIdx + 1)
                return;

            var prevStep = CurrentStep; //save prev step
            var step = Model.Setup.TurnbasedInfo.Steps[stepIdx];
            if (step != null)
            {
                // Leaving turn-by-turn clears the turn holder. The previous step is passed on so
                // InitializeCurrentStep can tell whether the control type changed.
                if (step.TurnControlType != TurnControlType.TurnByTurn)
                    State.CurrentPlayerColor = SeatColor.Unknown;

                State.CurrentStepIdx = stepIdx;
                CurrentStep = step;
                InitializeCurrentStep(modified, actionType, prevStep);
            }
        }

        public void PassToRandom()
        {
            if (!IsAllowed)
                return;

            // Picks uniformly among occupied seats; with none, nothing happens.
            var activeSeats = Model.Seats.Where(s => s.HasPlayer()).OrderBy(s => s.PositionNo).ToList();

            if (activeSeats.Count > 0)
            {
                var rnd = new System.Random();
                var idx = rnd.Next(0, activeSeats.Count);
                PassTurnTo(activeSeats[idx].Color);
            }
        }

        public void EndTurn()
        {
            if (!IsAllowed)
                return;

            var currentSeat = GetSeat(State.CurrentPlayerColor);
            if (currentSeat == null)
                return;

            // The turn goes to the next occupied seat by position and wraps to the lowest occupied
            // seat below the current one. For example, with occupied positions 0, 2 and 5 and the
            // turn at 5, the turn goes to 0.
            var allSeats = Model.Seats.OrderBy(s => s.PositionNo).ToList();

            var nextSeat = allSeats.FirstOrDefault(s => s.HasPlayer() && s.PositionNo > currentSeat.PositionNo);
            if (nextSeat == null)
                nextSeat = allSeats.FirstOrDefault(s => s.HasPlayer() && s.PositionNo < currentSeat.PositionNo);

            // In hot seat mode occupancy is ignored and the plain next seat by position is chosen.
            if (Config.Instance.PlayMode == PlayMode.HotSeat)
            {
                allSeats = Model.Seats.OrderBy(s => s.PositionNo).ToList();

                nextSeat = allSeats.FirstOrDefault(s => s.PositionNo > currentSeat.PositionNo);
                if (nextSeat == null)
                    nextSeat = allSeats.FirstOrDefault(s => s.PositionNo < currentSeat.PositionNo);
            }

            if (nextSeat != null)
            {
                PassTurnTo(nextSeat.Color);
            }
            else
            {
                // No other candidate exists, so the turn goes to a random occupied seat, possibly
                // the current one.
                PassToRandom();
            }
        }

        public void Pass()
        {
            // Only the seat holding the turn can pass. It records the Pass system status and then
            // ends the turn.
            var seat = GetSeat(State.CurrentPlayerColor);
            if (seat == null || !seat.HasPlayer())
                return;

            if (!IsPlayerMakingTurn(seat.Player))
                return;

            seat.UserTextStatus.Set(new TextStatus { Type = TextStatusType.System, Idx = (int)SystemStatus.Pass });
            EndTurn();
        }

        public void PassTurnTo(SeatColor playerColor, bool hotSeatJoined = false)
        {
            if (!IsAllowed)
                return;

            // In hot seat mode, unless hotSeatJoined is set, the turn is handed over by joining
            // the target seat; an unknown color does nothing.
            if (Config.Instance.PlayMode == PlayMode.HotSeat && !hotSeatJoined)
            {
                var seat = Model.Seats.FirstOrDefault(e => e.Color == playerColor);

                if (seat != null)
                    seat.Join();
            }
            else
                new PassTurnAction(Model, playerColor, 0).Execute();
        }

    }
}
