/*
 * A table element that keeps all its state in one TableStateInfo created by its constructor. State
 * and TableState return that same object, and assignments copy fields into it instead of replacing
 * it. Serialization writes face, lock, scale, and position and rotation passed through
 * OptimizeAccuracy(3), using Config's JSON converter. Deserialization parses into a new
 * TableStateInfo, copies it in, then calls AcceptChanges on the held object. Only removal in setup
 * mode is allowed; every other action returns false.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public class Table : Element
    {
        /// <summary>
        /// Set once in the constructor and read by both State and TableState, so the two always
        /// describe the same object.
        /// </summary>
        private readonly TableStateInfo _state;

        public Table()
        {
            _state = new TableStateInfo();
        }

        public TableStateInfo TableState
        {
            get { return _state; }
            private set
            {
                // The State setter copies only base fields and resets deck, seat and lock. Scale
                // is copied separately afterwards, and a missing scale becomes 1,1,1.
                State = value;

                if (value != null)
                    _state.Scale = value.Scale ?? new Vector3(1, 1, 1);
            }
        }

        public override string StateToString()
        {
            // State and TableState are the same object, so mixing them here reads one consistent
            // state.
            return Config.Instance.JsonConverter.From(new
            {
                BottomFace = TableState.BottomFace,
                Locked = TableState.Locked,
                Position = State.Position.OptimizeAccuracy(3),
                Rotation = State.Rotation.OptimizeAccuracy(3),
                Scale = TableState.Scale
            });
        }

        public override void StateFromString(string state)
        {
            if (state == null) return;

            // Parsed values are copied into the held state, not kept. Locked is therefore set to
            // false and DeckId and Seat to null whatever the string held. A null parse result
            // resets every field to its default.
            TableState = Config.Instance.JsonConverter.To<TableStateInfo>(state);
            TableState.AcceptChanges();
        }

        public override ElementStateInfo State
        {
            get { return _state; }
            internal set
            {
                if (_state == null) return;

                // A null assignment resets everything, including scale 1,1,1, instead of leaving
                // old values behind.
                if (value == null)
                {
                    _state.BottomFace = default(byte);
                    _state.DeckId = null;
                    _state.Locked = false;
                    _state.Position = new Vector3();
                    _state.Rotation = new Vector3();
                    _state.Scale = new Vector3(1, 1, 1);
                    _state.Seat = null;
                    return;
                }

                // Only face, position and rotation are taken from the value; the lock, deck and
                // seat below are cleared whatever it holds.
                _state.BottomFace = value.BottomFace;
                _state.Position = value.Position;
                _state.Rotation = value.Rotation;
                _state.DeckId = null;
                _state.Seat = null;
                _state.Locked = false;
            }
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

        public override bool AllowSelect()
        {
            return false;
        }

        public override bool AllowDeselect()
        {
            return false;
        }

        public override bool AllowFlip()
        {
            return false;
        }

        public override bool Move(Vector3 position)
        {
            return false;
        }

        public override bool Duplicate()
        {
            return false;
        }

        public override bool Rotate(Vector3 rotation)
        {
            return false;
        }

        public override bool Drop(Vector3 position, Vector3 rotation)
        {
            return false;
        }

        public override bool SyncPosition(Vector3 position, Vector3 rotation)
        {
            return false;
        }

        public override bool Select()
        {
            return false;
        }

        public override bool Deselect()
        {
            return false;
        }

        public override bool SetFace(byte bottomFace)
        {
            return false;
        }

        public override bool Flip(byte bottomFace)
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

        /// <summary>
        /// Содержит информацию о размере поля
        /// </summary>
        public class TableStateInfo : ElementStateInfo
        {
            private Vector3 _scale;

            public TableStateInfo()
            {
                // _scale starts null, so this goes through the setter's else branch and a new
                // instance already has a change marked.
                Scale = new Vector3(1, 1, 1);
            }

            /// <summary>
            /// Размер поля
            /// </summary>
            public Vector3 Scale
            {
                get { return _scale; }
                set
                {
                    // Changes are marked only on a real change. Null clears an existing scale, and
                    // a non-null value replaces it only when IsMatch reports a difference.
                    // Assigning null when the scale is already null does nothing.
                    if (_scale != null)
                    {
                        if (value == null || !_scale.IsMatch(value))
                        {
                            _scale = value;
                            MarkChanges();
                        }
                    }
                    else
                    {
                        if (value != null)
                        {
                            _scale = value;
                            MarkChanges();
                        }
                    }
                }
            }
        }
    }
}
