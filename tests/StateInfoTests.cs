/*
 * Unit checks that need no server: state change tracking ignores a tiny position shift, and the
 * combine check answers the same when asked twice. The assembly attribute here runs the test
 * classes one after another, which the shared static Stand setup relies on.
 */
using Ralvitra.Client;
using Ralvitra.Services.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralvitra.Client.Tests
{
    public class StateInfoTests
    {
        [Fact]
        public void PositionCountsAsChangedOnlyWhenItReallyMoves()
        {
            var state = new ElementStateInfo { Position = new Vector3(1f, 2f, 3f) };
            // AcceptChanges sets the baseline that HasChanges compares against.
            state.AcceptChanges();

            // A shift of 0.0001 on Z falls within the tolerance and is not counted as a change.
            state.Position = new Vector3(1f, 2f, 3.0001f);
            Assert.False(state.HasChanges());

            // A shift of 0.5 is counted, and the new value is kept.
            state.Position = new Vector3(1f, 2f, 3.5f);
            Assert.True(state.HasChanges());
            Assert.Equal(3.5f, state.Position.Z);
        }

        [Fact]
        public void CombiningAskedTwiceGivesTheSameAnswer()
        {
            // A prefab the size table does not know, at scale 2.
            var lantern = new ManifestInfo { ElementId = 1, ElementType = Services.Model.GameElements.GameElementType.GamePieces, Representation = RepresentationType.Prefab,
                Prefab = new ResourceInfo { Name = "Lantern", Uri = "pieces/lantern.prefab" }, Scale = 2, BoundingBox = new Vector3(1, 1, 1) };
            // The crate has no representation or prefab set, and its box is twice the lantern's.
            var crate = new ManifestInfo { ElementId = 2, ElementType = lantern.ElementType, Scale = 1, BoundingBox = new Vector3(2, 2, 2) };
            var first = lantern.CanCombineToRandomElement(crate);
            Assert.Equal(first, lantern.CanCombineToRandomElement(crate));
        }
    }
}
