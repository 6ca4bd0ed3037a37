/*
 * A game element that may be flipped only when interaction is allowed, it is not locked, and its
 * manifest describes one of four element kinds. It can also look up the setup manifest of the
 * element it refers to.
 */
using System.Linq;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public class RandomElement : Element
    {
        public override bool AllowFlip()
        {
            if (!AllowInteract()) return false;

            if (State.Locked) return false;

            if (Manifest.RandomElementInfo == null) return false;

            // Any ElementsType other than Cards, Tiles, Tokens or GamePieces denies flipping.
            if (Manifest.RandomElementInfo.ElementsType != GameElementType.Cards
                    && Manifest.RandomElementInfo.ElementsType != GameElementType.Tiles
                    && Manifest.RandomElementInfo.ElementsType != GameElementType.Tokens
                    && Manifest.RandomElementInfo.ElementsType != GameElementType.GamePieces)
            {
                return false;
            }

            return true;
        }

        public ManifestInfo GetElementManifest()
        {
            if (Model == null || Manifest.RandomElementInfo == null)
                return null;

            // Only the first id is used. If ElementIds is empty, FirstOrDefault gives the type's
            // default value, and the lookup returns null unless some setup entry carries that
            // value.
            var randomElementId = Manifest.RandomElementInfo.ElementIds.FirstOrDefault();
            return Model.SetupElementsInfo.FirstOrDefault(e => e.ElementId == randomElementId);
        }
    }
}
