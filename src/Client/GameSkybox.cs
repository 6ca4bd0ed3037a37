/*
 * Backdrop element whose overrides refuse selection, movement, drop and sync, faces, visibility
 * and duplication by returning false. Setup-mode removal is the only overridden operation that
 * acts.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class GameSkybox : Element
    {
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

        /// <summary>
        /// Returning false directly skips the base guards, so these operations send nothing in any
        /// mode.
        /// </summary>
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
        /// Removal needs only AbleInteract and Setup mode, with no selection step. Members not
        /// overridden here, such as Lock, keep the base code, which fails at AllowSelect.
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
