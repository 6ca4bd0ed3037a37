/*
 * Represents one seat at the table: its color, position, occupying player, camera presets, text
 * status and the hand of elements it holds. Public operations validate their input and then
 * execute an action object. The internal methods change the hand list and keep each element's
 * State.Seat equal to this seat's PositionNo. Model is assigned from outside and must be set
 * before Init, which builds the UserTextStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class Seat : IDisposable
    {
        private Player _player;
        private int? _playerId;
        private CameraSettings[] _cameraPresets;

        /// <summary>
        /// Written by SaveLastCameraPreset, which runs no action, unlike UpdateCameraSettings.
        /// </summary>
        public CameraSettings LastCamera; 

        protected internal Model Model { get; set; }
        /// <summary>
        /// Hand contents; callers only see copies through Elements, so they cannot change the list
        /// directly.
        /// </summary>
        private readonly List<Element> _elements = new List<Element>();

        internal Seat()
        {
            Color = SeatColor.Unknown;
            // Assigning null goes through the setter, which allocates an empty nine-slot preset
            // array.
            CameraPresets = null;
        }

        internal void Init()
        { 
            UserTextStatus = new UserTextStatus(Model, this);
        }

        public long TurnTimeTotal { get; internal set; }
        public UserTextStatus UserTextStatus { get; internal set; }
        public int PositionNo { get; internal set; }
        public CameraSettings DefaultCamera { get; internal set; }

        public CameraSettings[] CameraPresets
        {
            get { return _cameraPresets; }
            // Keeps a nine-slot array. Null resets it to nine empty slots. A non-null value copies
            // at most nine entries into the existing array. For example, a 4-element value
            // overwrites slots 0 to 3 and keeps slots 4 to 8, and a 12-element value copies only
            // its first 9.
            internal set
            {
                if (_cameraPresets == null || value == null)
                    _cameraPresets = new CameraSettings[9];

                if (value == null)
                    return;

                for (var cnt = 0; cnt < Math.Min(_cameraPresets.Length, value.Length); cnt++)
                    _cameraPresets[cnt] = value[cnt];
            }
        }

        public SeatColor Color { get; internal set; }

        public int? PlayerId
        {
            get { return _playerId; }
            // A changed id drops the cached Player so the next read looks it up again; an equal id
            // keeps the cache.
            internal set
            {
                if (_playerId != value)
                {
                    _playerId = value;
                    _player = null;
                }
            }
        }

        public Player Player
        {
            // Resolved lazily from Model.Players and cached. It stays null with no id, no model or
            // no matching player, and a miss is retried on every read.
            get
            {
                if (_player == null && _playerId.HasValue && Model != null)
                {
                    _player = Model.Players.FirstOrDefault(p => p.Id == _playerId.Value);
                }   
                return _player;
            }
        }

        public Element[] Elements
        {
            get { return _elements.ToArray(); }
        }

        public int HandSize
        {
            get { return _elements.Count; }
        }

        public bool IsHandVisible
        {
            get
            {
                // A missing model or setup counts as visible.
                if (Model == null || Model.Setup == null)
                    return true;

                return Model.Setup.AllowHand;
            }
        }

        public void SaveLastCameraPreset(Vector3 position, float angle, float zoom, float rotation)
        {
            LastCamera = new CameraSettings(position, angle, zoom, rotation);
        }

        /// <summary>
        /// Returns false on null input, no model, an empty array or when every element is already
        /// held. Otherwise it drops the held elements and executes the add action with the rest.
        /// For example, with A and B held, passing A, B and C sends only C.
        /// </summary>
        public bool AddElements(params Element[] elements)
        {
            if (elements == null || Model == null)
                return false;

            if (elements.Length == 0)
            {
                Config.Instance.Log.WarnFormat("Nothing to add. Probably attempt to add already existing elements to {0} seat", Color);
                return false;
            }

            var validElements = elements.Where(e => !_elements.Contains(e)).ToArray();

            if (validElements.Length == 0)
                return false;

            new AddElementsToSeatAction(this, validElements).Execute();
            return true;
        }

        /// <summary>
        /// Every given element must be in this hand. A single element that is not held aborts the
        /// whole transfer, and the names of the offending elements are logged.
        /// </summary>
        public bool TransferToSeat(Seat target, params Element[] elements)
        {
            if (elements == null || Model == null || target == null || !IsAbleToTransfer())
                return false;

            if (elements.Length == 0)
            {
                Config.Instance.Log.ErrorFormat("Nothing to transfer. Abort TransferToSeat.");
                return false;
            }

            var extraEl = elements.Except(_elements).ToArray();
            if (extraEl.Length != 0)
            {
                Config.Instance.Log.ErrorFormat("Elements {0} does not belong to seat {1}. Abort transfer operation", string.Join(",", extraEl.Select(el => el.Manifest.ElementName).ToArray()), Color);
                return false;
            }

            new ElementSeatTransferAction(this, target, elements).Execute();
            return true;
        }

        public bool TransferToTable(params Element[] elements)
        {
            // Same checks as TransferToSeat without a target, except that an empty array returns
            // false without logging.
            if (elements == null || Model == null || elements.Length == 0 || !IsAbleToTransfer())
                return false;

            var extraEl = elements.Except(_elements).ToArray();
            if (extraEl.Length != 0)
            {
                Config.Instance.Log.ErrorFormat("Elements {0} does not belong to seat {1}. Abort transfer operation", string.Join(",", extraEl.Select(el => el.Manifest.ElementName).ToArray()), Color);
                return false;
            }

            new ElementsTransferToTableAction(this, elements).Execute();
            return true;
        }

        public bool StartTransferToTable(params Element[] elements)
        {
            // Same validation as TransferToTable, but it runs the start-of-transfer action.
            if (elements == null || Model == null || elements.Length == 0 || !IsAbleToTransfer())
                return false;

            var extraEl = elements.Except(_elements).ToArray();
            if (extraEl.Length != 0)
            {
                Config.Instance.Log.ErrorFormat("Elements {0} does not belong to seat {1}. Abort start transfer operation", string.Join(",", extraEl.Select(el => el.Manifest.ElementName).ToArray()), Color);
                return false;
            }

            new ElementsStartTransferToTableAction(this, elements).Execute();
            return true;
        }

        public bool IsAbleToTransfer()
        {
            // Setup mode always allows transfers. Game, Demo and DemoGame modes allow them only
            // while a current party exists and is Playing or Finished. Other modes refuse.
            return Model.Mode == ModelMode.Setup
                || ((Model.Mode == ModelMode.DemoGame || Model.Mode == ModelMode.Game || Model.Mode == ModelMode.Demo)
                    && Model.CurrentGame != null && Model.CurrentGame.CurrentParty != null
                    && (Model.CurrentGame.CurrentParty.Status == GamePartyStatus.Playing
                        || Model.CurrentGame.CurrentParty.Status == GamePartyStatus.Finished));
        }

        /// <summary>
        /// True at once if the current player already sits here. An empty seat executes
        /// JoinSeatAction and returns true. A seat taken by someone else returns false.
        /// </summary>
        public bool Join()
        {
            if (PlayerId.HasValue && PlayerId.Value == Model.CurrentPlayer.Id)
                return true;
            if (!PlayerId.HasValue && Model != null)
            {
                new JoinSeatAction(this).Execute();
                return true;
            }
            return false;
        }

        public bool SetColor(SeatColor newColor)
        {
            new ChangeSeatColorAction(this, newColor).Execute();
            return true;
        }

        /// <summary>
        /// An empty seat counts as already left. Otherwise only the host or the seated player may
        /// leave it.
        /// </summary>
        public bool Leave()
        {
            if (!PlayerId.HasValue)
                return true;
            if (Model != null && (Model.CurrentPlayer.Host || Model.CurrentPlayer.Id == PlayerId.Value))
            {
                new LeaveSeatAction(false, this, false).Execute();
                return true;
            }
            return false;
        }

        public void UpdateCameraSettings(Vector3 position, float angle, float zoom, float rotation)
        {
            if (Model == null)
                return;
            // Camera settings are saved only in Setup mode; in any other mode the call does
            // nothing.
            if (Model.Mode == ModelMode.Setup)
            {
                new SaveSeatCameraSettingsAction(this, new CameraSettings(position, angle, zoom, rotation)).Execute();
            }
        }

        /// <summary>
        /// An id whose player is not found in Model.Players counts as an empty seat.
        /// </summary>
        public bool HasPlayer()
        {
            return PlayerId.HasValue && Player != null;
        }

        public bool IsCurrentPlayerSeat()
        {
            return HasPlayer() && PlayerId == Model.CurrentPlayer.Id;
        }

        /// <summary>
        /// Performs the actual hand update. It appends each element of this model that is not yet
        /// held, stamps State.Seat with PositionNo, and returns only the elements that were added.
        /// The result is empty when the input is empty or the model has no elements.
        /// </summary>
        internal Element[] AddElementsInternal(Element[] elements)
        {
            if (elements == null || elements.Length == 0)
                return new Element[0];

            if (Model == null || Model.Elements == null || Model.Elements.Count == 0)
                return new Element[0];

            var newElements = new List<Element>(elements.Length);

            foreach (var element in elements)
            {
                // Skips an element that belongs to another model or is already here.
                if (element.Model != Model || _elements.Contains(element))
                {
                    continue;
                }

                _elements.Add(element);

                if (element.State != null)
                    element.State.Seat = PositionNo;

                newElements.Add(element);

                Config.Instance.Log.DebugFormat("<color=yellow>Add element '{0}' seat '{1}'</color>", element.Id, Color);
            }


            return newElements.ToArray();
        }

        internal void AddElementsInternal(int[] ids)
        {
            if (Model == null || Model.Elements == null || Model.Elements.Count == 0 || ids == null || ids.Length == 0)
                return;

            // Maps ids to this model's elements that are not yet held; unknown ids are ignored.
            AddElementsInternal(Model.Elements.Where(e => ids.Contains(e.Id) && !_elements.Contains(e)).ToArray());
        }

        internal void RemoveElementsInternal(int[] ids)
        {
            if (_elements == null || _elements.Count == 0 || ids == null || ids.Length == 0)
                return;

            // Iterates backwards so RemoveAt does not shift elements that are still to be visited.
            for (var i = _elements.Count - 1; i >= 0; i--)
            {
                var el = _elements[i];
                if (ids.Contains(el.Id))
                {
                    // Clears State.Seat only when it still points at this seat.
                    if (el.State != null && el.State.Seat == PositionNo)
                        el.State.Seat = null;
                    _elements.RemoveAt(i);
                }
            }
        }

        internal void ClearElements()
        {
            _elements.Clear();
        }

        public void Dispose()
        {
            // The status is disposed before Model is cleared. Clearing PlayerId through its setter
            // also drops the cached Player.
            UserTextStatus.Dispose();
            Model = null;
            PlayerId = null;
            ClearElements();
        }
    }
}
