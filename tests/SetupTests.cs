/*
 * Round-trips setup 10. It hides element 3, moves element 4, saves, reloads and checks the edits
 * came back. Then it runs the save-and-publish main action and checks that the posted body carries
 * the publish flag.
 */
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Example;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// The setup editor saves what a later load gives back.
    /// </summary>
    public class SetupTests : StandTest
    {
        [Fact]
        public void ASavedSetupComesBackAsSaved()
        {
            Stand.Load(() => Model.LoadSetup(10));
            Assert.True(Stand.Element(3).Hide());
            Stand.Element(4).State.Position = new Services.Model.Vector3(7, 0, 7);
            new SaveSetupAction(Model).Execute();
            // A prefix match: saving setup 10 is expected under the path setups/11.
            Assert.True(Stand.Received("POST setups/11/save"));

            // Host.Load, not Stand.Load, because Stand.Load resets the server and would throw the
            // save away.
            Assert.True(Host.Load(() => Model.LoadSetup(10)));
            Assert.False(Stand.Element(3).IsVisible);
            // An untouched element stays visible, so the hide hit only element 3.
            Assert.True(Stand.Element(1).IsVisible);
            Assert.Equal(7f, Stand.Element(4).State.Position.X);

            using (var recorder = new Recorder())
            {
                Model.CurrentPlayer.GetMainActions().First(a => a.Type == ActionType.SaveAndPublishSetup).Execute();
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.SetupSavedAndPublished).Length > 0));
            }
            Assert.Contains(Stand.Server.Requests, r => r.StartsWith("POST setups/11/save") && r.Contains("\"Publish\":true"));
        }
    }
}
