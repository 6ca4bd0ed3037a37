/*
 * Models a die. A flip steps the bottom face through the faces cyclically. Launch picks a random
 * face and applies it through LaunchDiceAction when interaction is allowed.
 */
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client
{
    public class Dice : Element
    {
        protected internal override byte CalculateNewFlipFace()
        {
            int maxFacesCount = MaxFaces();

            // Wraps at the last face, e.g. with six faces 4 becomes 5 and 5 becomes 0.
            if (State.BottomFace < maxFacesCount - 1)
            {
                return (byte)(State.BottomFace + 1);
            }
            else
                return 0;
        }

        public virtual bool Launch()
        {
            int maxFacesCount = MaxFaces();
            // Next excludes the upper bound, so six faces give 0 to 5.
            int newDiceBottomFace = RandomProvider.GetThreadRandom().Next(0, maxFacesCount);
            return Launch((byte)newDiceBottomFace);
        }
                               
        public virtual bool Launch(byte bottomFace)
        {
            if (!AllowInteract())
                return false;

            new LaunchDiceAction(this, bottomFace).Execute();
            return true;
        }

        private int MaxFaces()
        {
            int faces = (int)Manifest.DiceType;
            // The face count is the DiceType value cast to int; Unknown falls back to six.
            if (Manifest.DiceType == DiceType.Unknown)
                faces = 6;
            return faces;
        }
    }
}
