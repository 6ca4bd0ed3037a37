/*
 * A bag is a container that accepts only unlocked cards, dice, game pieces, tiles, tokens,
 * counters, picture counters and vertical tokens. It can report whether the bag behaviour of every
 * element it holds permits dealing, drawing, draw-up-to and deal-up-to. Both Pop and PopN go
 * through PopNFiltered. PopNFiltered takes random elements with
 * TakeRandomElementsFromContainerAction instead of the base class's pop-from-container path.
 */
using System.Linq;

using Ralvitra.Services.Model;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client
{
    public class Bag : ContainerBase
    {
        /// <summary>
        /// All returns true for an empty array, so calling CanPush with no elements reports true.
        /// </summary>
        public override bool CanPush(params Element[] elements)
        {
            return elements.All(e => (e.GetElementType() == GameElementType.Cards ||
                                    e.GetElementType() == GameElementType.Dice ||
                                    e.GetElementType() == GameElementType.GamePieces ||
                                    e.GetElementType() == GameElementType.Tiles ||
                                    e.GetElementType() == GameElementType.Tokens ||
                                    e.GetElementType() == GameElementType.Counters ||
                                    e.GetElementType() == GameElementType.PictureCounters ||
                                    e.GetElementType() == GameElementType.VerticalTokens) &&
                                    !e.State.Locked);
        }

        public bool IsElementsAllowDeal()
        {
            // The double negation reads as "every held element allows dealing", so an empty bag
            // returns true; the three methods below follow the same pattern.
            return !ContainerState.Elements.Any(e => !Model.ElementById(e).Behaviour.BagBehaviour.IsDealAllowed());
        }

        public bool IsElementsAllowDraw()
        {
            return !ContainerState.Elements.Any(e => !Model.ElementById(e).Behaviour.BagBehaviour.IsDrawAllowed());
        }

        public bool IsElementsAllowDrawUpTo()
        {
            return !ContainerState.Elements.Any(e => !Model.ElementById(e).Behaviour.BagBehaviour.IsDrawUpToAllowed());
        }

        public bool IsElementsAllowDealUpTo()
        {
            return !ContainerState.Elements.Any(e => !Model.ElementById(e).Behaviour.BagBehaviour.IsDealUpToAllowed());
        }

        public override int[] Pop()
        {
            if (!CanPop()) return null;
            return PopN(1);
        }

        /// <summary>
        /// Returns null when CanPop fails or the bag holds no ids; otherwise it returns the ids the
        /// action reports in Taken. PopN passes null for the filter.
        /// </summary>
        public int[] PopNFiltered(int total, GameElementType[] filter)
        {
            if (!CanPop()) return null;
            if (ContainerState.Elements == null || ContainerState.Elements.Length == 0) return null;
            var action = new TakeRandomElementsFromContainerAction(this, total, filter);
            action.Execute();
            return action.Taken;
        }

        /// <summary>
        /// Unlike the base PopN, this path does not select the container first; it relies on
        /// CanPop.
        /// </summary>
        public override int[] PopN(int total)
        {
            return PopNFiltered(total, null);
        }
    }
} 
