#region

using System;
using System.Collections.Generic;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

#endregion

namespace Ralvitra.Client
{
    /// <summary>
    /// Extension methods for Client model.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// Determines whether specified <c>model</c> contains game rules.
        /// </summary>
        /// <param name="model">Client model instance</param>
        /// <returns>True if model has game rules, otherwise - false.</returns>
        public static bool HasRules(this Model model)
        {
            if (model == null)
                return false;

            // Any missing level of the rules tree means there are no rules.
            if ((model.CurrentGame == null) ||
                (model.CurrentGame.Rules == null) ||
                (model.CurrentGame.Rules.Rules == null) )
                return false;

            var urls = new List<string>();

            foreach (var rule in model.CurrentGame.Rules.Rules)
            {
                if (rule.Pages == null)
                    continue;

                foreach (var page in rule.Pages)
                {
                    // Only null pages are skipped; a page counts even if its Url is null or empty.
                    if (page != null)
                        urls.Add(page.Url); 
                }
            }
            
            // True as soon as at least one non-null page exists in any rule.
            return urls.Count > 0;
        }

        /// <summary>
        /// Determines whether specified <c>player</c> is able to interact with scene.
        /// </summary>
        /// <param name="player">Player to check.</param>
        /// <returns>True if player is able to interact with scene, otherwise False</returns>
        public static bool AbleInteract(this Player player)
        {
            if (player == null)
                return false;
            return player.AbleInteractWithScene();
        }


        /// <summary>
        /// Determines that current player of model is able to interact with scene.
        /// </summary>
        /// <param name="model">Model instance to check.</param>
        /// <returns>True if current player of specified model is able to interact with scene, otherwise False</returns>
        public static bool AbleInteract (this Model model)
        {
            if (model == null)
                return false;
            return AbleInteract(model.CurrentPlayer);
        }

        /// <summary>
        /// Determines whether specified <c>element</c> is able to interact with scene.
        /// </summary>
        /// <param name="element">Element to check.</param>
        /// <returns>True if element is able to interact with scene, otherwise False.</returns>
        public static bool AbleInteract(this Element element)
        {
            // An element without a State can never be interacted with.
            if (element == null || element.State == null)
                return false;
            // Past the State check, the answer depends only on the model's current player, not on
            // the element itself.
            return AbleInteract(element.Model);
        }

        /// <summary>
        /// Plays sound across all players.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="alias">Sound alias.</param>
        public static void PlayNetworkSound(this Model model, string alias)
        {
            // The second argument is null, so only the given alias is played.
            model.PlayNetworkSounds(alias, null);
        }

        /// <summary>
        /// Gives element by element identifier from model.
        /// </summary>
        /// <typeparam name="TElement">Element type.</typeparam>
        /// <param name="model">Model.</param>
        /// <param name="id">Element ID.</param>
        /// <returns>Element with specified ID</returns>
        public static TElement ElementById<TElement>(this Model model, int id) where TElement : Element
        {
            if (model == null)
                return default(TElement);

            var elements = model.Elements;
            if (elements == null)
                return default(TElement);

            // The scan runs from the end, so when several elements share an id, the last one in
            // the list is returned.
            for (var i = elements.Count - 1; i >= 0; i--)
            {
                var element = elements[i];
                // The first id match ends the search. If it is not a TElement, the result is null
                // even when an earlier element with that id has the right type.
                if (element.Id == id)
                    return element as TElement;
            }
            return default(TElement);
        }

        /// <summary>
        /// Creates a bug report.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="message">Description.</param>
        /// <param name="detail">Detailed description.</param>
        /// <param name="screenshot">Screenshot that is attached to the bug report.</param>
        public static void SubmitBug(this Model model, String message, String detail, byte[] screenshot)
        {
            // No interaction check is made here, so bug reports can be sent even when the player
            // may not act on the scene.
            new SubmitBugAction(model, message, detail, screenshot).Execute();
        }

        /// <summary>
        /// Upgrades the element.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="newElementId">New element identifier.</param>
        public static void UpgradeElements(this Model model, int newElementId)
        {
            // Nothing is sent unless the current player may interact with the scene.
            if (model == null || !AbleInteract(model)) return;
            new UpgradeElementAction(model, newElementId).Execute();
        }


        /// <summary>
        /// Sends a hidden-area transfer of the given elements, but only when the current player may
        /// interact with the scene.
        /// </summary>
        public static void HiddenAreaTransferElements(this Model model, Element[] elements)
        {
            // Both checks are needed: a null model returns here before AbleInteract is consulted.
            if (model == null || !AbleInteract(model)) return;
            new HiddenAreaElementsTransferAction(model, elements).Execute();
        }


        /// <summary>
        /// Gives element by element identifier from model.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="id">Element ID.</param>
        /// <returns>Element with specified ID</returns>
        public static Element ElementById(this Model model, int id)
        {
            return ElementById<Element>(model, id);
        }

        /// <summary>
        /// Gives elements by element identifiers from model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="ids">The ids.</param>
        /// <returns>Elements with specified IDs</returns>
        public static Element[] ElementsById(this Model model, params int[] ids)
        {
            if (model == null || ids == null)
                return new Element[0];

            // An empty ids array gives an empty result without touching model.Elements.
            if (ids.Length == 0)
                return new Element[0];

            var elements = model.Elements;
            var elementsLength = elements.Count;

            if (elementsLength == 0)
                return new Element[0];

            // The capacity assumes about one match per id; more matches grow the list.
            var elementsResult = new List<Element>(ids.Length);

            // The result follows the order of ids, not the order of model.Elements. A repeated id
            // adds its elements again, every element carrying the id is added, and ids with no
            // match are skipped.
            for (var idIndex = 0; idIndex < ids.Length; idIndex++)
            {
                var id = ids[idIndex];
               

                for (var i = 0; i < elementsLength; i++)
                {
                    var element = elements[i];
                    if (element.Id == id)
                    {
                        elementsResult.Add(element);
                    }
                }
            }

            return elementsResult.ToArray();

        }


        /// <summary>
        /// Element types that may be held in a hand. A new array is built on each call, so callers
        /// may change it without affecting others.
        /// </summary>
        public static GameElementType[] AllowedElementTypesInHand()
        {
            return new[]
            {
                GameElementType.Tiles,
                GameElementType.Cards,
                GameElementType.Tokens,
                GameElementType.GamePieces,
                GameElementType.Decks,
                GameElementType.Dice,
                GameElementType.Counters,
                GameElementType.PictureCounters
            };
        }

        /// <summary>
        /// Selects elements by player.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements to selected.</param>
        /// <returns>Elements that was allowed for selecting.</returns>
        public static Element[] SelectElements(this Model model, Element [] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return new Element[0];

            // Only elements passing AllowSelect() are selected and returned. No action is sent
            // when none pass.
            var allowed = elements.Where(e => e.AllowSelect()).ToArray();
            if (allowed.Length != 0)
                new SelectElementsAction(allowed).Execute();
            return allowed;
        }

        /// <summary>
        /// Deselects elements by player.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements to deselected.</param>
        /// <returns>Elements that was allowed for deselecting</returns>
        public static Element[] DeselectElements(this Model model, Element[] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return new Element[0];
            
            // Only elements passing AllowDeselect() are deselected and returned. No action is sent
            // when none pass.
            var allowed = elements.Where(e => e.AllowDeselect()).ToArray();
            if (allowed.Length != 0)
                new DeselectElementsAction(allowed).Execute();
            return allowed;
        }

        /// <summary>
        /// Flips specified elements from with the new bottom face.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements to be flipped.</param>
        /// <param name="newBottomFace">New bottom face of elements</param>
        /// <returns>Elements that was allowed for flipping</returns>
        public static Element[] FlipElements(this Model model, Element[] elements, byte? newBottomFace = null)
        {
            if (model == null || elements == null || elements.Length == 0)
                return new Element[0];

            var allowed = elements.Where(e => e.AllowFlip()).ToArray();
            var notToFlip = new List<Element>(allowed);
            foreach (var element in elements.Where(element => element.GetElementType() == GameElementType.Decks && !element.Behaviour.AllowFlip))
            {
                notToFlip.Remove(element);
            }
            // Decks are dropped here even when AllowFlip() accepted them, if their behaviour
            // forbids flipping. For example, three elements where two pass AllowFlip() and one of
            // those two is a deck with Behaviour.AllowFlip off leaves one element to flip.
            allowed = notToFlip.ToArray();
            if (allowed.Length != 0)
            {
                new FlipElementsAction(allowed, newBottomFace).Execute();
            }
            else
            {
                EventManager.Instance.Queue(new ImposibleUserActionEvent(model.CurrentPlayer));
            }
            return allowed;
        }

        /// <summary>
        /// Locks or unlocks elements.
        /// </summary>
        /// <param name="model">Model instance.</param>  
        /// <param name="elements">Element to lock or unlock</param>
        /// <param name="isLock">if set to <c>true</c> [is lock].</param>
        /// <returns>Elements that was allowed for locking or unlocking</returns>
        public static Element[] SwitchElementsLockState(this Model model, Element[] elements, bool isLock)
        {
            if (model == null || elements == null || elements.Length == 0)
                return new Element[0];

            // The same isLock value is applied to every allowed element. No action is sent when
            // none pass AllowLockSwitch().
            var allowed = elements.Where(e => e.AllowLockSwitch()).ToArray();
            if (allowed.Length != 0)
                new LockElementsAction(isLock, allowed).Execute();
            return allowed;
        }

        /// <summary>
        /// Moves elements in specified direction by the player.
        /// The <c>deltaTime</c> is used for smothness.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements to be moved.</param>
        /// <param name="deltaTime">Time from last call.</param>
        /// <returns>True if <c>model</c> and <c>elements</c> are valid, otherwise - false.</returns>
        public static bool MoveElements(this Model model, Element [] elements, float [] deltaTime)
        {
            if (model == null || elements == null || elements.Length == 0)
                return false;

            var allowedMove = new Dictionary<Element, float>();

            // deltaTime is read by the same index as elements, so it must be at least as long as
            // elements. Elements refused by AllowMove() skip their deltaTime entry.
            for (var i = 0; i < elements.Length; i++)
            {
                var element = elements[i];
                if (!element.AllowMove())
                    continue;
                // Dictionary.Add throws if the same allowed element appears twice in elements.
                allowedMove.Add(element, deltaTime[i]);
            }

            if (allowedMove.Count > 0)
                new MoveElementsAction(allowedMove.Keys.ToArray(), allowedMove.Values.ToArray()).Execute();
            // Returns true whenever the input is valid, even if no element was allowed to move and
            // no action was sent.
            return true;
        }

        /// <summary>
        /// Drops the elements to new position and new rotation.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Element to be dropped.</param>
        /// <param name="newPosition">New elements position.</param>
        /// <param name="newRotation">New elements rotation.</param>
        /// <returns>True if all parameters are corrected, otherwise - false.</returns>
        public static bool DropElements(this Model model, Element[] elements, Vector3[] newPosition, Vector3[] newRotation)
        {
            // The three arrays are parallel, so index i of newPosition and newRotation belongs to
            // elements[i]. Unlike select, flip or move, no per-element permission filter is
            // applied here.
            if (model == null || elements == null || newPosition == null || newRotation == null || elements.Length == 0 ||
                elements.Length != newPosition.Length || elements.Length != newRotation.Length)
                return false;

            new DropElementsAction(model, elements, newPosition, newRotation).Execute();
            return true;
        }

        /// <summary>
        /// Synchronises elements position.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements.</param>
        /// <param name="newPosition">New position.</param>
        /// <param name="newRotation">New rotation.</param>
        /// <returns>Elements that were synchronised; empty if parameters are invalid.</returns>
        [Obsolete("May be not stable")]
        public static Element[] SyncElements(this Model model, Element[] elements, Vector3[] newPosition, Vector3[] newRotation)
        {
            if (model == null || elements == null || newPosition == null || newRotation == null || elements.Length == 0 ||
                elements.Length != newPosition.Length || elements.Length != newRotation.Length)
                return new Element[0];

            // Separate lists are used because the count of non-null elements is not known in
            // advance.
            var newPositions = new List<Vector3>();
            var newRotations = new List<Vector3>();
            var lElements = new List<Element>();

            // Null entries are dropped together with the position and rotation at the same index,
            // so the three lists stay aligned. For example, elements {a, null, c} send positions
            // {p0, p2}.
            for (var i = 0; i < elements.Length; i++)
            {
                if (elements[i] != null)
                {
                    lElements.Add(elements[i]);
                    newPositions.Add(newPosition[i]);
                    newRotations.Add(newRotation[i]);
                }
            }

            new SyncElementsAction(model, lElements.ToArray() , newPositions.ToArray(), newRotations.ToArray()).Execute();

            // The returned array holds only the non-null elements that were sent.
            return lElements.ToArray();
        }

        /// <summary>
        /// Simulates physics on specified elements.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements need to be updated phisics.</param>
        /// <returns>False if <c>model</c> or <c>elements</c> parameters is invalid, otherwise - true.</returns>
        public static bool SimulatePhysics(this Model model, params Element[] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return false;

            // Empty entries and elements already controlled by someone are left out of the simulation.
            var allowed = elements.Where(t => t != null && !t.ControlledBy.HasValue).ToArray();
            // The logged count is the number passed in, before controlled elements are filtered
            // out.
            Config.Instance.Log.DebugFormat("Simulate physics. Elements count: '{0}'", elements.Length);
            // The action is sent even when every element was filtered out and allowed is empty.
            new SimulateElementsAction(model, true, false, allowed).Execute();
            return true;
        }

        /// <summary>
        /// Stops physics on specified elements.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements.</param>
        /// <returns>False if <c>model</c> or <c>elements</c> parameters is invalid, otherwise - true.</returns>
        public static bool StopPhysics(this Model model, params Element[] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return false;
            
            // No filtering happens here: every passed element, controlled or not, gets its physics
            // stopped.
            new SimulateElementsAction(model, false, true, elements).Execute();
            return true;
        }

        /// <summary>
        /// Takes the control on specified elements.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements.</param>
        /// <returns>True if <c>model</c> and <c>elements</c> are different from null and <c>elements</c> is not empty.</returns>
        public static bool TakeControl(this Model model, params Element[] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return false;

            // Locked elements are skipped. The action is still sent if every element was locked.
            var allowed = elements.Where(t => !t.IsLocked).ToArray();
            new ControlChangedAction(model, model.CurrentPlayer.Id, allowed).Execute();
            return true;
        }        
        
        /// <summary>
        /// Removes the control on specified elements.
        /// </summary>
        /// <param name="model">Model instance.</param>
        /// <param name="elements">Elements.</param>
        /// <returns>True if <c>model</c> and <c>elements</c> are different from null and <c>elements</c> is not empty.</returns>
        public static bool RemoveControl(this Model model, params Element[] elements)
        {
            if (model == null || elements == null || elements.Length == 0)
                return false;

            var allowed = elements.Where(t => !t.IsLocked).ToArray();

            // A null player id in the control action means the elements are released rather than
            // handed to a player.
            new ControlChangedAction(model, null, allowed).Execute();
            return true;
        }

        /// <summary>
        /// Determines whether player is correctly interact with scene.
        /// </summary>
        /// <param name="elements">Elements to check</param>
        /// <returns>True if player is correctly interact with scene, otherwise - false.</returns>
        public static bool InteractionAllowed(Element[] elements)
        {
            // An empty array returns true, because All() holds for no elements.
            return elements.All(e => e.AllowInteract());
        }
    }
}
