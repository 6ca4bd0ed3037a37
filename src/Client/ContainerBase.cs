/*
 * Holds other elements as an array of integer ids. A single ContainerStateInfo is created in the
 * constructor and serves as both State and ContainerState. Setters copy values into that object
 * instead of replacing it, so any reference to the state stays current. StateFromString
 * deserializes, copies the result in, accepts changes and registers this object as the observer.
 * Push runs the push action and then deselects the pushed elements. PopN first selects the
 * container, and it pops only while the current player holds that selection.
 */
using Ralvitra.Services.Model;
using Ralvitra.Client.Actions;

namespace Ralvitra.Client
{
    public class ContainerBase : Element, IContainer, INotificationPropertyObserver
    {
        /// <summary>
        /// The one state instance, assigned once and never replaced; both state properties return
        /// it.
        /// </summary>
        readonly ContainerStateInfo _state;

        protected ContainerBase()
        {
            _state = new ContainerStateInfo(this);
        }

        public int[] Elements
        {
            get
            {
                return ContainerState != null ? ContainerState.Elements : null;
            }
        }

        public ContainerStateInfo ContainerState
        {
            get
            {
                return _state;
            }
            // Base fields are copied through the State setter, which does not touch Elements, so
            // the id list is copied here; a null list becomes an empty array.
            private set
            {
                State = value;
                if (value == null)
                    _state.Elements = new int[0];
                else
                    _state.Elements = value.Elements ?? new int[0];
            }
        }

        public void OnPropertyChanged()
        {

        }

        public override bool AllowFlip()
        {
            return false;
        }

        /// <summary>
        /// Position and rotation are rounded to three decimals by the default OptimizeAccuracy, so
        /// 1.23456 is written as 1.235; the held ids are saved as they are.
        /// </summary>
        public override string StateToString()
        {
            return Config.Instance.JsonConverter.From(new
            {
                BottomFace = ContainerState.BottomFace,                
                Locked = ContainerState.Locked,
                Position = State.Position.OptimizeAccuracy(),
                Rotation = State.Rotation.OptimizeAccuracy(),
                ContainerState.DeckId,
                ContainerState.Seat,
                ContainerState.Elements
            });
        }

        public override void StateFromString(string state)
        {
            if (state == null)
                return;

            // This assignment goes through the private setter, which copies into _state, so the
            // AcceptChanges and SetObserver calls below act on the shared instance and not on the
            // deserialized copy.
            ContainerState = Config.Instance.JsonConverter.To<ContainerStateInfo>(state);
            ContainerState.AcceptChanges();
            ContainerState.SetObserver(this);
        }

        /// <summary>
        /// Exposes the same _state as ContainerState; a null value resets the base fields to
        /// defaults and leaves the held ids unchanged.
        /// </summary>
        public override ElementStateInfo State
        {
            get
            {
                return _state;
            }
            internal set
            {
                // _state is assigned in the constructor body, so before then it is null and the
                // setter does nothing.
                if (_state == null)
                    return;
                if (value == null)
                {
                    _state.BottomFace = 0;
                    _state.DeckId = null;
                    _state.Position = new Vector3();
                    _state.Rotation = new Vector3();
                    _state.Seat = null;
                    _state.Locked = false;
                }
                else
                {
                    _state.BottomFace = value.BottomFace;
                    _state.DeckId = value.DeckId;
                    _state.Position = value.Position;
                    _state.Rotation = value.Rotation;
                    _state.Seat = value.Seat;
                    _state.Locked = value.Locked;
                }
            }
        }

        public virtual bool CanPush(params Element[] elements)
        {
            return false;
        }


        /// <summary>
        /// Popping needs model interaction to be allowed, a non-negative Id, and control of the
        /// element.
        /// </summary>
        public virtual bool CanPop()
        {
            if (!Model.AbleInteract())
                return false;
            if (Id < 0)
                return false;
            return AbleForControl();
        }

        /// <summary>
        /// Returns false without acting when the current player cannot interact with the scene,
        /// when control is not available, or when no elements are given.
        /// </summary>
        public virtual bool Push(params Element[] elements)
        {
            if (!Model.CurrentPlayer.AbleInteractWithScene())
                return false;

            if (!AbleForControl() || elements == null || elements.Length == 0)
            {
                return false;
            }
            new PushElementsToContainerAction(this, elements).Execute();

            // Deselection runs after the push, on the same elements.
            new DeselectElementsAction(elements).Execute();

            return true;
        }

        public virtual Element Element
        {
            get
            {
                return this;
            }
        }

        public virtual int Count
        {
            get { return ContainerState.Elements.Length; }
        }

        public virtual int[] Pop()
        {
            if (!Model.AbleInteract())
                return null;
            return PopN(1);
        }

        /// <summary>
        /// Returns null when interaction is blocked, when selection fails, when another player
        /// holds the selection, or when the container holds no ids.
        /// </summary>
        public virtual int[] PopN(int total)
        {
            if (!Model.AbleInteract())
                return null;

            // if we haven't lock it protect from overlapping interactions
            if (SelectedBy == null)
            {
                if (!Select())
                {
                    return null;
                }
            }

            // if it is locked by this user
            if (SelectedBy == Model.CurrentPlayer.Id )
            {
                if (ContainerState.Elements != null && ContainerState.Elements.Length > 0)
                {
                    var action = new PopElementsFromContainerAction(this, total);
                    action.Execute();
                    return action.Popped;
                }
            }
            return null;
        }

        /// <summary>
        /// The base container does not support taking from the back and always returns null.
        /// </summary>
        public virtual int[] PopNFromBack(int total)
        {
            return null;
        }
    }
}
