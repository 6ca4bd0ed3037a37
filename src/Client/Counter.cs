/*
 * A counter element whose whole state is a CounterStateInfo holding lock, position, rotation and
 * an integer value. State returns that same object. Value changes go through
 * ChangeCounterValueAction, and flipping is refused.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class Counter : Element
    {
        public Counter()
        {
            CounterState = new CounterStateInfo();
        }

        public CounterStateInfo CounterState
        {
            get;
            private set;
        }

        /// <summary>
        /// Position and rotation are rounded to three decimals; the lock flag and counter value are
        /// written as they are.
        /// </summary>
        public override string StateToString()
        {
            return Config.Instance.JsonConverter.From(new
            {
                CounterState.Locked,                
                Position = State.Position.OptimizeAccuracy(),
                Rotation = State.Rotation.OptimizeAccuracy(),
                CounterState.CounterValue
            });
        }

        public virtual void SetValue(int newValue )
        {
            new ChangeCounterValueAction(this, newValue, false).Execute();
        }

        /// <summary>
        /// A null or empty string leaves the state unchanged; otherwise the deserialized object
        /// replaces CounterState outright, unlike the container, which copies into a fixed
        /// instance.
        /// </summary>
        public override void StateFromString(string state)
        {
            if (string.IsNullOrEmpty(state))
                return;
            CounterState = Config.Instance.JsonConverter.To<CounterStateInfo>(state);
            CounterState.AcceptChanges();
        }

        public override ElementStateInfo State
        {
            get
            {
                return CounterState;
            }
            // A null value resets everything, including a counter value of 0; a non-null value
            // copies lock, position and rotation and keeps the current counter value.
            internal set
            {
                if (CounterState == null)
                    return;
                if (value == null)
                {
                    CounterState.Locked = false;
                    CounterState.Position = new Vector3();
                    CounterState.Rotation = new Vector3();
                    CounterState.CounterValue = 0;
                }
                else
                {
                    CounterState.Locked = value.Locked;
                    CounterState.Position = value.Position;
                    CounterState.Rotation = value.Rotation;
                }
            }
        }

        public override bool AllowFlip()
        {
            return false;
        }

        public override bool Flip(byte bottomFace)
        {
            return false;
        }
    }
}
