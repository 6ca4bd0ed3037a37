/*
 * Creates the turn controller for a model and applies its starting step, then reacts to step
 * changes and emptied seats. The start index is the saved step if there is one, else 0. Entering a
 * turn-by-turn step may pick a player, while any other step clears the turn holder.
 */
using System;
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.DemoZone;

namespace Ralvitra.Client
{
    public partial class TurnControl : IDisposable
    {
        internal TurnControl(Model model, TurnbasedMode mode, TurnbasedStateInfo state)
        {
            Model = model;
            Mode = mode;
            // A missing state is replaced by a fresh one, so later code always sees a State
            // object.
            State = state ?? new TurnbasedStateInfo();

            int stepIdx = 0;
            switch (mode)
            {
                case TurnbasedMode.TurnByTurn:
                    stepIdx = 0;
                    break;
                default:
                    break;
            }
            if (State != null && State.CurrentStepIdx.HasValue)
                stepIdx = State.CurrentStepIdx.Value;

            // This runs after the saved index is read, so on mobile hot seat step 1 wins over a
            // restored step.
            if (Config.Instance.IsMobile && Config.Instance.PlayMode == PlayMode.HotSeat)
                stepIdx = 1;

            SwitchStepInternal(stepIdx, false, TurnActionSource.Initialization);
        }

        internal void Initialize()
        {
        }

        internal void CheckPlayerAction()
        {
            // Outside hot seat mode, this ends the turn when the seat holding it in a turn-by-turn
            // step has lost its player.
            if (Config.Instance.PlayMode == PlayMode.HotSeat)
                return;

            if (CurrentStep != null && CurrentStep.TurnControlType == TurnControlType.TurnByTurn)
            {
                Seat currentSeat = GetSeat(State.CurrentPlayerColor);

                if (currentSeat != null && !currentSeat.HasPlayer())
                    EndTurn();
            }
        }

        internal void InitializeCurrentStep(bool modified = false, TurnActionSource actionType = TurnActionSource.Unknown, TurnbasedStepInfo prevStep = null)
        {
            if (CurrentStep != null && CurrentStep.TurnControlType == TurnControlType.TurnByTurn)
                InitializeTurnbased(modified, actionType, prevStep);
            else
                InitializeSandbox(actionType);
        }

        private void InitializeTurnbased(bool modified = false, TurnActionSource actionType = TurnActionSource.Unknown, TurnbasedStepInfo prevStep = null)
        {
            Config.Instance.Log.Debug(">>>>>>>>>>>>>>>>>>>>> Color: " + State.CurrentPlayerColor);

            // Switching between two steps of the same control type keeps the current turn holder.
            if (prevStep != null && CurrentStep != null && prevStep.TurnControlType == CurrentStep.TurnControlType)
                return;

            // Only player-triggered switches pick a player: the caller's own seat, or a random one
            // if unseated or modified is set.
            if (actionType == TurnActionSource.Player)
            { 
                if (!modified)
                {
                    if (Model.CurrentPlayer.Seat != null)
                        PassTurnTo(Model.CurrentPlayer.Seat.Color);
                    else
                        PassToRandom();  
                }
                else
                {
                    PassToRandom();
                }
            }
        }

        private void InitializeSandbox(TurnActionSource actionType = TurnActionSource.Unknown)
        {
            State.CurrentPlayerColor = SeatColor.Unknown;
        }

        public void Dispose()
        {
            Model = null;
        }

        private Seat GetSeat(SeatColor playerColor)
        {
            return Model.Seats.FirstOrDefault(s => s.Color == playerColor);
        }

    }
}
