/*
 * Models one table element on the client: its identity, manifest, behaviour flags, state, and
 * which player has selected or controls it, plus the permission checks and user operations built
 * on them. Each operation first asks a guard such as AbleInteract, AllowSelect, AllowMove or
 * AbleForControl. If the guard passes, it builds an action object, calls Execute on it and returns
 * true; if it refuses, it returns false without building one. Selection is the usual precondition:
 * Remove, Duplicate and ChangeLock select the element themselves when nobody holds it and give up
 * when another player does. Subclasses narrow these rules by overriding the virtual Allow methods
 * and operations.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Actions;
using static Ralvitra.Client.Model.Events;
using GameElementType = Ralvitra.Services.Model.GameElements.GameElementType;
using System.Diagnostics;

namespace Ralvitra.Client
{
    public class Element
    {
        /// <summary>
        /// Most operations read Model without testing it, so it has to be assigned before they run;
        /// only the Allow checks, IsSelectedByCurrentUser and StopSimulation test it for null
        /// first.
        /// </summary>
        public Model Model { get; internal set; }

        /// <summary>
        /// Stays null until a real id is assigned through Id; while null, Id falls back to
        /// TemporarlyId.
        /// </summary>
        private int? _id;

        public Element()
        {
            _id = null;
            TemporarlyId = 0;
            // State and Behaviour are filled only when still null. HiddenArea overrides State, and
            // its setter ignores this assignment because its backing object does not exist yet
            // when this constructor runs.
            if (State == null) State = new ElementStateInfo();
            // The Behaviour setter calls UpdateRotation, which does nothing here because Manifest
            // is still null.
            if (Behaviour == null) Behaviour = new BehaviourInfo();
        }

        public int TemporarlyId { get; internal set; }

        public int Id
        {
            // Example: with _id null and TemporarlyId 0, Id is 0; once _id is 42, Id is 42
            // whatever TemporarlyId holds.
            get { return _id ?? TemporarlyId; }
            internal set { _id = value; }
        }

        public bool IsVisible { get { return State.IsVisible; } }

        public bool IsInTempDeck
        {
            get;
            set;
        }

        public bool IsHovered
        {
            get;
            set;
        }

        public bool IsLocked { get { return State.Locked; } }

        public bool SimulatePhysics { get { return State.SimulatePhysics; } }

        public ManifestInfo Manifest { get; protected set; }

        public BehaviourInfo Behaviour
        {
            get { return _behaviour; }
            protected internal set
            {
                _behaviour = value;
                // The rotation step needs both Behaviour and Manifest, and SetManifest calls
                // UpdateRotation too, so whichever of the two is assigned second fills in the
                // step.
                UpdateRotation();
            }
        }

        public int? ControlledBy { get; internal set; }

        public int? SelectedBy { get; internal set; }

        public void PatchManifest(ManifestInfo patch)
        {
            // A patch is applied only to the manifest of the same element; a null manifest, a null
            // patch or a different ElementId leaves everything untouched.
            if (Manifest == null || patch == null || patch.ElementId != Manifest.ElementId) return;
            Manifest.FlatReconstruction = patch.FlatReconstruction;
            Manifest.FlatReconstruction2 = patch.FlatReconstruction2;
            Manifest.FlatReconstructionCollider = patch.FlatReconstructionCollider;
            Manifest.ModelReconstruction = patch.ModelReconstruction;
            Manifest.FrontMagneticMap = patch.FrontMagneticMap;
            Manifest.AdvancedCollider = patch.AdvancedCollider;
            // The front magnetic map may have changed, so the magnetic points are rebuilt from the
            // patched manifest.
            MagneticPoints = Utils.GetMagneticPoints(Manifest);
        }

        private BehaviourInfo _behaviour;

        public bool IsTemporarly
        {
            // An assigned id of 0 or below also counts as temporary; for example, _id = 0 gives
            // true even though Id then returns 0 from _id.
            get { return _id == null || _id.Value <= 0; }
        }

        public bool HasMagnet { get { return (MagneticPoints!=null &&  MagneticPoints.Length > 0); } }

        public MagneticPoint[] MagneticPoints { get; internal set; }

        public virtual ElementStateInfo State { get; internal set; }

        public int LastControlledPlayer { get; set; }

        public virtual String StateToString()
        {
            // Only these fields are serialised, under the names ElementStateInfo reads back.
            return Config.Instance.JsonConverter.From(new {
                State.BottomFace, State.Locked, Position = State.Position.OptimizeAccuracy(), Rotation = State.Rotation.OptimizeAccuracy(), State.DeckId, State.Seat,
                IsVisible
            });
        }

        public virtual void StateFromString(String state)
        {
            // A null string leaves the current state unchanged.
            if(state ==null)return;

            var elementStateInfo = Config.Instance.JsonConverter.To<ElementStateInfo>(state);

            // The deserialised object replaces State rather than being merged into it, and
            // AcceptChanges is called on that new object.
            State = elementStateInfo;
            State.AcceptChanges();
        }

        public void ElementPoped(Player initiatedBy)
        {
            // Only queues an event on EventManager; no action is executed here.
            EventManager.Instance.Queue(new ElementPopedEvent(this, initiatedBy));
        }

        public virtual bool SetAnimationState(ElementAnimationState state)
        {
            // Only AbleInteract is checked; the element does not have to be selected or
            // controlled.
            if (!Model.AbleInteract()) return false;
            new SetElementAnimationStateAction(this, state).Execute();
            return true;
        }

        public virtual bool Move(Vector3 position)
        {
            // AllowMove covers mode, behaviour flag, selectability and control; when it refuses,
            // no action is built.
            if (!AllowMove()) return false;
            new MoveElementAction(this, position).Execute();
            return true;
        }

        public virtual bool Remove()
        {
            if (!Model.AbleInteract()) return false;
            // An unselected element is selected first, and the removal is refused if that
            // selection fails.
            if(!SelectedBy.HasValue)
            {
                if (!Select()) return false;
            }
            // After the selection step, an element held by another player is refused.
            if (SelectedBy.HasValue && SelectedBy.Value != Model.CurrentPlayer.Id) return false;
            // Setup mode removes any element, while Game and DemoGame remove only decks; every
            // other mode refuses, and any selection made above stays in place.
            if(Model.Mode == ModelMode.Setup || 
                ((Model.Mode == ModelMode.Game || Model.Mode == ModelMode.DemoGame) && Manifest.ElementType == GameElementType.Decks))
            {
                new RemoveElementAction(this).Execute();
                return true;
            }
            return false;
        }

        public virtual bool Duplicate()
        {
            if (!Model.AbleInteract()) return false;
            if (!SelectedBy.HasValue)
            {
                if (!Select()) return false;
            }
            if (SelectedBy.HasValue && SelectedBy.Value != Model.CurrentPlayer.Id) return false;
            // Duplication works only in Setup mode, although the selection steps above still run
            // in other modes.
            if (Model.Mode != ModelMode.Setup) return false;
            new DuplicateElementAction(this).Execute();
            return true;
        }

        [Obsolete]
        public virtual bool Rotate(Vector3 rotation)
        {
            throw new NotImplementedException("Rotate method obsolete.");
        }

        public bool IsSelected
        {
            [DebuggerStepThrough]
            get { return SelectedBy != null; }
        }

        public bool IsSelectedByCurrentUser
        {
            get { return Model != null && Model.CurrentPlayer != null && SelectedBy == Model.CurrentPlayer.Id; }
        }

        public virtual bool DragRelease()
        {
            if (!Model.AbleInteract()) return false;
            
            // Returns true even when the current player does not hold the element; in that case
            // nothing is sent.
            if (SelectedBy == Model.CurrentPlayer.Id)
            {
                new DragReleaseElementAction(this).Execute();
            }
            return true;
        }

        public virtual bool Drop(Vector3 position, Vector3 rotation)
        {
            if (!Model.AbleInteract()) return false;
            
            // A null position or rotation skips the action but still reports success.
            if (position != null && rotation != null)
            {
                new DropElementAction(this, position, rotation).Execute();
            }
            return true;
        }

        [Obsolete("May be out of date")]
        public virtual bool SyncPosition(Vector3 position, Vector3 rotation)
        {
            if (!Model.AbleInteract()) return false;
            // Unlike DragRelease, a sync for an element held by someone else returns false.
            if (SelectedBy == Model.CurrentPlayer.Id)
            {
                if (position != null && rotation != null)
                {
                    new SyncPositionElementAction(this, position, rotation).Execute();
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual bool AllowSelect()
        {
            if (Model == null) return false;
            // Demo mode additionally needs a current player who has a seat.
            if (Model.Mode == ModelMode.Demo)
                if (Model.CurrentPlayer == null || Model.CurrentPlayer.Seat == null) return false;
            // In Game, Demo and DemoGame the behaviour's AllowSelect flag can forbid selection;
            // other modes ignore it.
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
            {
                if (Behaviour != null && !Behaviour.AllowSelect) return false;
            }
            if (!Model.AbleInteract()) return false;

            // Final gate: the element must be uncontrolled or controlled by the current player.
            return AbleForControl();
        }

        public virtual bool Select()
        {
            if (AllowSelect())
            {
                new SelectElementsAction(new[] { this }).Execute();
                return true;
            }

            // When AllowSelect refuses, an element the current player already holds still counts
            // as selected, so the caller gets true for that selection.
            if (SelectedBy.HasValue && SelectedBy.Value == Model.CurrentPlayer.Id)
                return true;

            return false;

        }

        public virtual bool AllowDeselect()
        {
            // Only the player holding the selection may release it; an unselected element gives
            // false here, and Deselect treats that case separately.
            return Model != null && SelectedBy == Model.CurrentPlayer.Id;
        }

        public virtual bool AllowLockSwitch()
        {
            if (!AllowSelect()) return false;
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
            {
                // Elements whose manifest name contains Meeple need AllowChangeLock before the
                // type switch runs.
                if (Manifest.ElementName.Contains("Meeple"))
                    if (!Behaviour.AllowChangeLock)
                        return false;
                var type = GetElementType();
                // Every listed type checks the same AllowChangeLock flag; types not listed, such
                // as Decks, skip it.
                switch (type)
                {
                    case GameElementType.Cards:
                    case GameElementType.Tiles:
                    case GameElementType.Tokens:
                    case GameElementType.VerticalTokens:
                    case GameElementType.GamePieces:
                    case GameElementType.Dice:
                        if (!Behaviour.AllowChangeLock) return false;
                        break;
                    case GameElementType.Musicboxes:
                        if (!Behaviour.AllowChangeLock) return false;
                        break;
                    case GameElementType.Counters:
                    case GameElementType.PictureCounters:
                    case GameElementType.Bags:
                        if (!Behaviour.AllowChangeLock) return false;
                        break;
                }
            }
            // The element must then be unselected or selected by the current player; for example,
            // an element selected by player 3 while player 5 is current gives false.
            if (Model != null && Model.AbleInteract() && (!SelectedBy.HasValue || SelectedBy == Model.CurrentPlayer.Id)) return true;
            return false;
        }

        public virtual bool Deselect()
        {
            if (AllowDeselect())
            {
                new DeselectElementsAction(new[] { this }).Execute();
                return true;
            }

            // Deselecting an element nobody holds counts as success.
            if (SelectedBy == null)
                return true;

            return false;
        }

        public virtual bool AllowFlip()
        {
            if (!AllowSelect()) return false;
            Config.Instance.Log.DebugFormat("<color=red>Restriction: <color=orange>AllowFlip</color></color>");
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
            {
                var type = GetElementType();
                // Types not in the switch skip the behaviour's AllowFlip flag.
                switch (type)
                {
                    case GameElementType.Cards:
                    case GameElementType.Tiles:
                    case GameElementType.Tokens:
                    case GameElementType.VerticalTokens:
                    case GameElementType.GamePieces:
                    case GameElementType.Dice:
                        if (!Behaviour.AllowFlip) return false;
                        break;
                    case GameElementType.Musicboxes:
                        if (!Behaviour.AllowFlip) return false;
                        break;
                }
            }

            return AllowInteract() && !State.Locked;
        }

        public virtual bool AllowRotate()
        {
            if (Model == null) return false;

            // In Game, Demo and DemoGame, rotation needs the behaviour flag, a non-zero rotation
            // step (UpdateRotation sets 60 or 90) and selectability; other modes skip these tests.
            if ((Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
                && (!Behaviour.AllowRotate || Behaviour.Rotation == 0 || !AllowSelect())) return false;

            return AllowInteract() && !State.Locked;
        }

        public virtual bool AllowMove()
        {
            if (Model == null) return false;
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.DemoGame || Model.Mode == ModelMode.Demo)
            {
                // Unlike AllowRotate and AllowFlip, this method does not test the lock itself;
                // AllowInteract below does.
                if (!Behaviour.AllowMove || !AllowSelect()) return false;
            }
            return AllowInteract();
        }

        public virtual bool AllowInteract()
        {
            if (Model == null) return false;
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
            {
                // In play modes the current player must exist and have a seat.
                if (!AllowSelect() || Model.CurrentPlayer == null || Model.CurrentPlayer.Seat == null) return false;
            }
            if (!Model.AbleInteract()) return false;
            // Negative ids are refused, while a temporary id of 0 passes.
            if (Id < 0)
                return false;
            // Locked elements are refused here; AllowInteractLocked below runs the same checks
            // without this lock test.
            return !State.Locked && AbleForControl();
        }
        public virtual bool AllowInteractLocked()
        {
            if (Model == null) return false;
            if (Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo || Model.Mode == ModelMode.DemoGame)
            {
                if (!AllowSelect() || Model.CurrentPlayer == null || Model.CurrentPlayer.Seat == null) return false;
            }
            if (!Model.AbleInteract()) return false;
            if (Id < 0)
                return false;
            return AbleForControl();
        }

        public static GameElementType GetElementType(Element element)
        {
            // A missing element or manifest gives Any.
            if (element == null || element.Manifest == null) return GameElementType.Any;
            var elType = element.Manifest.ElementType;
            // A random element reports RandomElementInfo.ElementsType instead of RandomElement,
            // and it throws when that info is missing rather than falling back to a default.
            if (elType == GameElementType.RandomElement)
            {
                if (element.Manifest.RandomElementInfo != null)
                {
                    elType = element.Manifest.RandomElementInfo.ElementsType;
                }
                else
                {
                    throw new Exception("Random element manifest has no RandomElementType value.");
                }
            }
            
            return elType;
        }

        public Services.Model.GameElements.GamePiecesType GetElementSubType()
        {
            return GetElementSubType(this);
        }

        public static Services.Model.GameElements.GamePiecesType GetElementSubType(Element element)
        {
            if (element == null || element.Manifest == null) return Services.Model.GameElements.GamePiecesType.Unknown;
            var elType = element.Manifest.ElementType;
            var subType = Services.Model.GameElements.GamePiecesType.Unknown;
            // Here RandomElementInfo replaces the type whenever it is present, whatever the
            // manifest type; GetElementType does this only for RandomElement.
            if (element.Manifest.RandomElementInfo != null) elType = element.Manifest.RandomElementInfo.ElementsType;
            // Only game pieces carry a subtype; every other type yields Unknown.
            if (elType == GameElementType.GamePieces)
            {
                subType = element.Manifest.GamePiecesType;
            }
            
            return subType;
        }

        public virtual Element RepresentativeElement()
        {
            if (Manifest == null) return null;
            // A Decks manifest on an object that is a Deck hands the call to the Deck; in every
            // other case, including a Decks manifest on a non-Deck object, the element represents
            // itself.
            if (Manifest.ElementType == GameElementType.Decks)
            {
                var deck = this as Deck;
                if (deck != null) return deck.RepresentativeElement();
            }
            return this;
        }

        public GameElementType GetElementType()
        {
            return GetElementType(this);
        }

        public virtual void SetManifest(ManifestInfo manifestInfo)
        {
            Manifest = manifestInfo;
            UpdateRotation();
        }

        protected internal virtual byte CalculateNewFlipFace()
        {
            // Example: face 0 gives 1, while face 1 or any other value gives 0.
            return (byte) (State.BottomFace == 0 ? 1 : 0);
        }

        public virtual bool Flip(byte bottomFace)
        {
            // Flip and SetFace share one guard and differ only in the action class they execute.
            return SetFaceInternal(bottomFace, () => new FlipElementAction(this, bottomFace).Execute());
        }

        public virtual bool SetFace(byte bottomFace)
        {
            return SetFaceInternal(bottomFace, () => new SetElementFaceAction(this, bottomFace).Execute());
        }

        private void UpdateRotation()
        {
            // Hexagonal forms get 60 and every other form gets 90; while Behaviour or Manifest is
            // null nothing changes.
            if (Behaviour != null && Manifest != null)
                Behaviour.Rotation = Manifest.ElementForm == Services.Model.GameElements.GameElementForm.Hexagonal ? 60 : 90;
        }

        private bool SetFaceInternal(byte bottomFace, Action action)
        {
            // Requires that nobody else controls the element.
            if(!AbleForControl()) return false;
            // Asking for the face already at the bottom returns true without sending an action.
            if (State.BottomFace == bottomFace) return true;
            action();
            return true;
        }

        public virtual bool Show()
        {
            // Visibility changes need only AbleInteract, not selection or control.
            if (!Model.AbleInteract()) return false;
            new ChangeElementVisibilityAction(this, true).Execute();
            return true;
        }

        public virtual bool Hide(bool forOthersOnly = false)
        {
            if (!Model.AbleInteract()) return false;
            new ChangeElementVisibilityAction(this, false, forOthersOnly).Execute();
            return true;
        }

        public virtual bool Lock()
        {
            return ChangeLock(true);
        }

        public virtual bool Unlock()
        {
            return ChangeLock(false);
        }

        public virtual void StopSimulation()
        {
            // Nothing happens while Model is null.
            if (Model != null) Model.StopPhysics(new[] { this });
        }

        public virtual bool IsControlledBy(int id)
        {
            return ControlledBy == id;
        }

        public virtual bool AbleForControl()
        {
            // Model.CurrentPlayer is read only when some player controls the element.
            return ControlledBy == null || IsControlledBy(Model.CurrentPlayer.Id);
        }

        private bool ChangeLock(bool locked)
        {
            if (!Model.AbleInteract() || !AllowLockSwitch()) return false;
            // Asking for the lock state the element already has returns true with no action.
            if (State.Locked == locked) return true;
            // An unselected element is selected first; only a selection held by the current player
            // leads to the lock action.
            if (!SelectedBy.HasValue)
            {
                if (!Select()) return false;
            }
            if (SelectedBy.HasValue && SelectedBy.Value == Model.CurrentPlayer.Id)
            {
                new LockElementsAction(locked, new[] { this }).Execute();
                return true;
            }
            return false;
        }
    }
}
