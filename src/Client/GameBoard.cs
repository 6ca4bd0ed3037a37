/*
 * Board element that starts locked. While locked it refuses selection, deselection, moving and
 * dropping, and it always refuses flipping and lock switching. Unlocking through Locked restores
 * the inherited checks.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class GameBoard : Element
    {
        private bool _locked;

        public bool Locked
        {
            get { return _locked; }
            set
            {
                // Locking first releases the board's selection so no player keeps holding it; in
                // the constructor Model is still null, so this call finds nothing to release.
                if (value)
                    Deselect();
                _locked = value;
            }
        }

        public GameBoard()
        {
            Locked = true;
        }

        public override bool AllowMove()
        {
            return !Locked && base.AllowMove();
        }

        public override bool AllowFlip()
        {
            return false;
        }

        public override bool AllowLockSwitch()
        {
            return false;
        }

        public override bool AllowDeselect()
        {
            if (Locked) return false;
            return base.AllowDeselect();
        }

        public override bool AllowSelect()
        {
            if (Locked) return false;
            return base.AllowSelect();
        }

        public override bool Drop(Vector3 position, Vector3 rotation)
        {
            if (Locked) return false;
            return base.Drop(position, rotation);
        }

        public override bool Rotate(Vector3 rotation)
        {
            if (Locked) return false;
            return base.Rotate(rotation);
        }

        public override bool Move(Vector3 position)
        {
            if (Locked) return false;
            return base.Move(position);
        }

        /// <summary>
        /// Unlike the base Remove, no selection is needed, and only Setup mode removes a board.
        /// </summary>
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
