/*
 * An element that can only be removed, and only in setup mode while the model allows interaction.
 * Removal runs through a RemoveElementAction. Every other action override returns false without
 * changing anything, so select, move, rotate, drop, sync, flip, set face, duplicate, hide and show
 * are all refused.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public class Surface : Element
    {
        public override bool Remove()
        {
            // The interaction check comes first, so even in setup mode a model that cannot
            // interact refuses removal.
            if (!Model.AbleInteract()) return false;
            if (Model.Mode == ModelMode.Setup)
            {
                // True means only that the action was executed; the action's own outcome is not
                // checked here.
                new RemoveElementAction(this).Execute();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Allow queries answer false as well, so callers that ask before acting refuse too.
        /// </summary>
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
    }
}
