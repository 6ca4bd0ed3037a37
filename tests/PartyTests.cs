using Ralvitra.Services.Model;
using Xunit;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Jobs 34 and 35: the game party and its scores.
    /// </summary>
    public class PartyTests : StandTest
    {
        [Fact]
        public void ResetRunsOnTheServerAndReloads()
        {
            Stand.LoadTable();
            Assert.True(Model.CurrentGame.CurrentParty.Reset());
            Assert.True(Stand.Received("POST tables/100/party/current/reset"));
            Assert.True(Stand.Pump(() => Model.CurrentGame != null && Model.CurrentGame.CurrentParty.Status == GamePartyStatus.Awaiting));
        }
    }
}
