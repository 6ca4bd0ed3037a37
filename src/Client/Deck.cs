/*
 * Models a deck as one ContainerStateInfo that serves as both State and DeckState. It holds the
 * ordered card ids, writes them to JSON and reads them back, and performs pops, pushes and
 * shuffles through action objects once the interaction checks pass. The IsElementsAllow* checks
 * turn card ids into elements through a cache that is built on first use and dropped after every
 * push and pop, and when OnPropertyChanged runs. For Deal, Draw, DrawUpTo, DealUpTo and Take, the
 * deck's own behaviour first receives the union of the cards' lists, or null when any card has no
 * list, and then the cards are asked.
 */
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client
{
    public class Deck : Element, IContainer, INotificationPropertyObserver
    {
        /// <summary>
        /// Card elements in the same order as _state.Elements, or null when LoadElementsCache must
        /// rebuild them.
        /// </summary>
        private Element[] _elementsCache;
        /// <summary>
        /// Readonly: the setters copy values into this one object rather than replacing it, so any
        /// reference to State or DeckState stays current.
        /// </summary>
        private readonly ContainerStateInfo _state;

        public Deck()
        {
            _state = new ContainerStateInfo(this);
            _elementsCache = null;
        }

        public override void SetManifest(Services.Model.ManifestInfo manifestInfo)
        {
            base.SetManifest(manifestInfo);
            // Set after the base call, so whatever representation the manifest carried is
            // overwritten.
            Manifest.Representation = Services.Model.RepresentationType.FlatReconstruction;
        }

        public ContainerStateInfo DeckState
        {
            get
            {
                return _state;
            }
            // Copies the position-type fields through the State setter, then replaces the element
            // ids; a null value or null id list becomes an empty array, so Elements is non-null
            // after this setter.
            private set
            {
                State = value;
                if (value == null)
                    _state.Elements = new int[0];
                else
                    _state.Elements = value.Elements ?? new int[0];
            }
        }

        public int[] Elements
        {
            get
            {
                return DeckState != null ? DeckState.Elements : null;
            }
        }

        /// <summary>
        /// Position and rotation go through OptimizeAccuracy(3) before serializing; State and
        /// DeckState are the same object, so all fields come from one snapshot, with Elements in
        /// deck order.
        /// </summary>
        public override string StateToString()
        {
            return 
                Config.Instance.JsonConverter.From(
                    new
                    {
                        BottomFace = DeckState.BottomFace,
                        Locked = DeckState.Locked,
                        Position = State.Position.OptimizeAccuracy(3),
                        Rotation = State.Rotation.OptimizeAccuracy(3),
                        DeckId = DeckState.DeckId,
                        Seat = DeckState.Seat,
                        Elements = DeckState.Elements
                    }
                );
        }

        public override void StateFromString(string state)
        {
            if (state != null)
            {
                // The assignment goes through the private setter, which copies into _state, so the
                // following calls act on _state and the deserialized object is not kept; a null
                // string changes nothing.
                DeckState = Config.Instance.JsonConverter.To<ContainerStateInfo>(state);
                DeckState.AcceptChanges();
                // Registers the deck as observer of its state so that later changes can reach
                // OnPropertyChanged and clear the element cache.
                DeckState.SetObserver(this);
            }
        }

        public override ElementStateInfo State
        {
            get 
            { 
                return _state; 
            }
            // Copies every field except Elements, so changing position, face or lock never changes
            // the card list; a null value resets those fields to defaults.
            internal set 
            {
                // _state is assigned in the constructor body, so any earlier call finds it null
                // and returns without effect.
                if (_state == null) return;
                if (value == null)
                {
                    _state.BottomFace = 0;
                    _state.Locked = false;
                    _state.DeckId = null;
                    _state.Position = new Services.Model.Vector3();
                    _state.Rotation = new Services.Model.Vector3();
                    _state.Seat = null;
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

        /// <summary>
        /// Returns null without a model or with no cards; BottomFace 0 picks the last id, otherwise
        /// the first, e.g. ids [4,7,9] give element 9 for face 0 and element 4 for face 1.
        /// </summary>
        public override Element RepresentativeElement()
        {
            if (Model == null || DeckState.Elements == null || DeckState.Elements.Length == 0)
                return null;

            if (DeckState.BottomFace == 0)
                return Model.ElementById(DeckState.Elements[DeckState.Elements.Length - 1]);
            else
                return Model.ElementById(DeckState.Elements[0]);
        }

        /// <summary>
        /// If any card has a null Deal list, the deck gets AllowDeal(null) and the result is true
        /// only when every card allows dealing; otherwise the deck gets the distinct union of the
        /// lists, e.g. [1,2] and [2,3] give [1,2,3], and one allowing card suffices.
        /// </summary>
        public bool IsElementsAllowDeal()
        {
            if (!IsHandAllowed())
                return false;

            var elements = LoadElementsCache();

            if (elements.Any(e => e.Behaviour.DeckBehaviour.Deal == null))
            {
                Behaviour.DeckBehaviour.AllowDeal(null);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDealAllowed());
            }
            else
            {
                var cardsSubset = elements.Select(e => e.Behaviour.DeckBehaviour.Deal).SelectMany(card => card).Distinct().ToArray();
                Behaviour.DeckBehaviour.AllowDeal(cardsSubset);
                return elements.Any(e => e.Behaviour.DeckBehaviour.IsDealAllowed());
            }
        }

        /// <summary>
        /// Same pattern as IsElementsAllowDeal, using the Draw lists: all cards must allow when one
        /// list is null, any card suffices otherwise.
        /// </summary>
        public bool IsElementsAllowDraw()
        {
            if (!IsHandAllowed())
                return false;

            var elements = LoadElementsCache();

            if (elements.Any(e => e.Behaviour.DeckBehaviour.Draw == null))
            {
                Behaviour.DeckBehaviour.AllowDraw(null);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDrawAllowed());
            }
            else
            {
                var cardsSubset = elements.Select(e => e.Behaviour.DeckBehaviour.Draw).SelectMany(card => card).Distinct().ToArray();
                Behaviour.DeckBehaviour.AllowDraw(cardsSubset);
                return elements.Any(e => e.Behaviour.DeckBehaviour.IsDrawAllowed());
            }
        }

        /// <summary>
        /// Unlike Deal and Draw, both branches require every card to allow; with no cards, Any is
        /// false, the union is empty and the result is true.
        /// </summary>
        public bool IsElementsAllowDrawUpTo()
        {
            if (!IsHandAllowed())
                return false;

            var elements = LoadElementsCache();

            if (elements.Any(e => e.Behaviour.DeckBehaviour.DrawUpTo == null))
            {
                Behaviour.DeckBehaviour.AllowDrawUpTo(null);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDrawUpToAllowed());
            }
            else 
            {
                var cardsSubset = elements.Select(e => e.Behaviour.DeckBehaviour.DrawUpTo).SelectMany(card => card).Distinct().ToArray();
                Behaviour.DeckBehaviour.AllowDrawUpTo(cardsSubset);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDrawUpToAllowed());
            }
        }

        /// <summary>
        /// Same as IsElementsAllowDrawUpTo, using the DealUpTo lists; every card must allow in both
        /// branches.
        /// </summary>
        public bool IsElementsAllowDealUpTo()
        {
            if (!IsHandAllowed())
                return false;

            var elements = LoadElementsCache();

            if (elements.Any(e => e.Behaviour.DeckBehaviour.DealUpTo == null))
            {
                Behaviour.DeckBehaviour.AllowDealUpTo(null);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDealUpToAllowed());
            }
            else 
            {
                var cardsSubset = elements.Select(e => e.Behaviour.DeckBehaviour.DealUpTo).SelectMany(card => card).Distinct().ToArray();
                Behaviour.DeckBehaviour.AllowDealUpTo(cardsSubset);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsDealUpToAllowed());
            }
        }

        public bool IsElementsAllowShuffle()
        {
            // The per-card check runs in the play modes, Game, Demo and DemoGame; Setup and Preview
            // skip it and always allow shuffling.
            if (Model.Mode == Services.Model.ModelMode.Demo || Model.Mode == Services.Model.ModelMode.DemoGame || Model.Mode == Services.Model.ModelMode.Game)
            {
                var elements = LoadElementsCache();
                // Every card must allow shuffling; an empty deck passes.
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.AllowShuffle);
            }
            else
                return true;
        }

        /// <summary>
        /// These four checks use All, so they return true for an empty deck.
        /// </summary>
        public bool IsElementsAllowFlip()
        {
            var elements = LoadElementsCache();
            return elements.All(e => e.Behaviour.AllowFlip);
        }

        public bool IsElementsAllowRotate()
        {
            var elements = LoadElementsCache();
            return elements.All(e => e.Behaviour.AllowRotate);
        }

        public bool IsElementsAllowChangeLock()
        {
            var elements = LoadElementsCache();
            return elements.All(e => e.Behaviour.AllowChangeLock);
        }

        public bool IsElementsAllowSelect()
        {
            var elements = LoadElementsCache();
            return elements.All(e => e.Behaviour.AllowSelect);
        }

        /// <summary>
        /// Not gated by the hand setting; the deck receives the union of Take lists, or null, and
        /// every card must allow in both branches.
        /// </summary>
        public bool IsElementsAllowTake()
        {
            var elements = LoadElementsCache();

            if (elements.Any(e => e.Behaviour.DeckBehaviour.Take == null))
            {
                Behaviour.DeckBehaviour.AllowTake(null);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsTakeAllowed());
            }
            else
            {
                var cardsSubset = elements.Select(e => e.Behaviour.DeckBehaviour.Take).SelectMany(card => card).Distinct().ToArray();
                Behaviour.DeckBehaviour.AllowTake(cardsSubset);
                return !elements.Any(e => !e.Behaviour.DeckBehaviour.IsTakeAllowed());
            }
        }

        public void AddElementsToDeckBehaviour()
        {
        }

        /// <summary>
        /// Deal, draw and their up-to variants are refused when the setup disallows hands.
        /// </summary>
        private bool IsHandAllowed()
        {
            return Model.Setup.AllowHand;
        }

        /// <summary>
        /// If nobody holds the deck it tries to select it first; the shuffle runs only when the
        /// selection belongs to the current player, otherwise false.
        /// </summary>
        public bool Shuffle()
        {
            if (!Model.AbleInteract())
                return false;

            if (SelectedBy == null)
                if (!Select())
                    return false;

            if (SelectedBy == Model.CurrentPlayer.Id)
            {
                new ShuffleDeckAction(this).Execute();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns false with nothing to push; the elements are added through the action (false
        /// here, true in PushToBack), deselected, and the cache is cleared because the id list
        /// changed.
        /// </summary>
        public bool Push(params Element[] elements)
        {
            if (!AllowInteract() || elements == null || elements.Length == 0)
                return false;

            new PushElementsToDeckAction(this, elements, false).Execute();
            new DeselectElementsAction(elements).Execute();
            ClearElementsCache();
            return true;
        }

        public bool PushToBack(params Element[] elements)
        {
            if (!AllowInteract() || elements == null || elements.Length == 0)
                return false;

            new PushElementsToDeckAction(this, elements, true).Execute();
            new DeselectElementsAction(elements).Execute();
            ClearElementsCache();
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
            get
            {
                return DeckState.Elements.Length;
            }
        }

        /// <summary>
        /// Model-level interaction comes first; an element with a negative Id is refused before the
        /// control check.
        /// </summary>
        public override bool AllowInteract()
        {
            if (!Model.AbleInteract())
                return false;
            if (Id < 0)
                return false;
            return AbleForControl();
        }

        public bool CanPop()
        {
            return AllowInteract();
        }

        public int[] Pop()
        {
            if (!AllowInteract())
                return null;

            return PopN(1);
        }

        /// <summary>
        /// A null from PopN becomes an empty array, so callers never receive null.
        /// </summary>
        public Element[] PopElements(int size)
        {
            var elementsIds = PopN(size);
            return elementsIds == null ? new Element[0] : Model.ElementsById(elementsIds);
        }

        /// <summary>
        /// Passes the current count so all cards are requested.
        /// </summary>
        public Element[] PopAllElements()
        {
            return PopElements(DeckState.Elements.Length);
        }

        /// <summary>
        /// Returns null when interaction is refused or the deck is empty; otherwise the ids come
        /// from the action's Popped after it runs, and the cache is cleared.
        /// </summary>
        public int[] PopN(int total)
        {
            if (!AllowInteract())
                return null;

            if (DeckState.Elements == null || DeckState.Elements.Length == 0)
                return null;
                
            var action = new PopElementsFromDeckAction (this, total, false);
            action.Execute ();

            ClearElementsCache ();

            return action.Popped;
        }

        /// <summary>
        /// Same as PopN, but the action takes cards from the back.
        /// </summary>
        public int[] PopNFromBack(int total)
        {
            if (!AllowInteract())
                return null;

            if (DeckState.Elements == null || DeckState.Elements.Length == 0)
                return null;

            var action = new PopElementsFromDeckAction (this, total, true);
            action.Execute ();

            ClearElementsCache ();

            return action.Popped;
        }

        public void OnPropertyChanged()
        {
            ClearElementsCache();
        }

        private void ClearElementsCache()
        {
            _elementsCache = null;
        }

        private Element[] LoadElementsCache()
        {
            // Each id is resolved once through Model.ElementById and the array is reused until the
            // cache is cleared.
            if (_elementsCache == null)
                _elementsCache = _state.Elements.Select(e => Model.ElementById(e)).ToArray();
            return _elementsCache;
        }
    }

}
