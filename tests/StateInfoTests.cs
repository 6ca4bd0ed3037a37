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
            state.AcceptChanges();

            state.Position = new Vector3(1f, 2f, 3.0001f);
            Assert.False(state.HasChanges());

            state.Position = new Vector3(1f, 2f, 3.5f);
            Assert.True(state.HasChanges());
            Assert.Equal(3.5f, state.Position.Z);
        }
    }
}
