/*
 * Hidden area tied to a seat, whose state lives in one HiddenAreaStateInfo object created in the
 * constructor. Assignments to State and HiddenAreaState copy values field by field into that
 * object rather than replacing it. The seat colour decides who may interact during play,
 * BottomFace 1 marks the area as hidden, and ToggleShowContent flips it. Moving, rotating and
 * removing are limited to setup-type modes, while lock, flip and visibility operations are
 * refused.
 */
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class HiddenArea : Element
    {
        public override ElementStateInfo State {
            get { return _state; }
            internal set
            {
                // Returns early while _state is null, which is the case when the Element
                // constructor assigns State before this class's constructor has run.
                if (_state == null) return;
                // A null value resets the fields to defaults instead of clearing the object.
                if (value == null)
                {
                    _state.BottomFace = 0;
                    _state.Locked = false;
                    _state.DeckId = null;
                    _state.Position = new Vector3();
                    _state.Rotation = new Vector3();
                    _state.Seat = null;
                }
                else
                {
                    // Only these six fields are copied; SeatColor is kept here, and
                    // HiddenAreaState copies it separately.
                    _state.BottomFace = value.BottomFace;
                    _state.DeckId = value.DeckId;
                    _state.Position = value.Position;
                    _state.Rotation = value.Rotation;
                    _state.Seat = value.Seat;
                    _state.Locked = value.Locked;
                }
            }
        }

        public override string StateToString()
        {
            // Adds SeatColor to the serialised fields and leaves out IsVisible.
            return Config.Instance.JsonConverter.From(new
            {
                this.HiddenAreaState.BottomFace, this.HiddenAreaState.Locked, Position = State.Position.OptimizeAccuracy(), Rotation = State.Rotation.OptimizeAccuracy(),
                this.HiddenAreaState.DeckId, this.HiddenAreaState.Seat, this.HiddenAreaState.SeatColor
            });
        }

        public override void StateFromString(string state)
        {
            if (state == null) return;
            // The private setter copies the parsed values into the existing state object, so
            // AcceptChanges below runs on that object.
            HiddenAreaState = Config.Instance.JsonConverter.To<HiddenAreaStateInfo>(state);

            HiddenAreaState.AcceptChanges();
        }

        private readonly HiddenAreaStateInfo _state;

        public HiddenAreaStateInfo HiddenAreaState
        {
            get { return _state; }
            private set
            {
                State = value;
                _state.SeatColor = value.SeatColor;
            }
        }

        public HiddenArea()
        {
            _state = new HiddenAreaStateInfo();
        }

        public SeatColor ColorId
        {
            get { return HiddenAreaState.SeatColor; }
        }

        public HiddenAreaState CurrentState
        {
            get
            {
                // BottomFace 1 means Hidden; 0 or any other value means Visible.
                return State.BottomFace == 1
                    ? Ralvitra.Client.HiddenAreaState.Hidden
                    : Ralvitra.Client.HiddenAreaState.Visible;
            }
        }


        public void AssignSeat(int seatNumber)
        {
            // Seats are matched by PositionNo; with no match the colour stays unchanged.
            var seat = Model.Seats.FirstOrDefault(s => s.PositionNo == seatNumber);
            if (seat != null)
            {
                HiddenAreaState.SeatColor = seat.Color;
            }
        }

        public bool ToggleShowContent()
        {
            if (!AllowInteract()) return false;

            new FlipElementsAction(new[] {this}).Execute();

            return true;
        }

        public override bool AllowInteract()
        {
            if (!base.AllowInteract()) return false;
            // In Setup and Preview any player who passes the base check may interact; other modes
            // require the current player's seat colour to equal the area's colour.
            return Model.Mode == ModelMode.Setup || Model.Mode == ModelMode.Preview || Model.CurrentPlayer.Seat.Color == HiddenAreaState.SeatColor;
        }

        public override bool AllowLockSwitch()
        {
            return false;
        }

        public override bool Lock()
        {
            return false;
        }

        public override bool AllowFlip()
        {
            return false;
        }

        public override bool Hide(bool forOthersOnly = false)
        {
            return false;
        }

        public override bool Show()
        {
            return false;
        }


        public override bool AllowMove()
        {
            return base.AllowMove() && (Model.Mode == ModelMode.Setup || Model.Mode == ModelMode.Preview);
        }

        public override bool AllowRotate()
        {
            if (!base.AllowRotate() || Model.Mode != ModelMode.Setup && Model.Mode != ModelMode.Preview) return false;
            return true;
        }

        public override bool Remove()
        {
            if (!Model.AbleInteract()) return false;

            if (Model.Mode == ModelMode.Setup)
            {
                new RemoveElementAction(this).Execute();
                return true;
            }
            return false;
        }
    }
}
