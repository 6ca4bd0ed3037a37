/*
 * Covers chat, bug reports, the action menus of each mode and the host's web request builders.
 * Chat and bug reports are checked both through what the Model raises and through what the server
 * stored or received. The menu test maps action types to the events they must raise and runs every
 * offered action that has an entry. The web helper test fires each request and waits until every
 * completion handler has run.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// Chat, bug reports, menus and the host's web helpers.
    /// </summary>
    public class OtherTests : StandTest
    {
        [Fact]
        public void ChatIsEchoedStoredAndLoaded()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Assert.True(Model.CurrentPlayer.SendChatMessage("Good game"));
                Assert.True(recorder.Await(Events.ChatMessageRecieved));
                // The server stores the message for table 100, so exactly one is expected.
                Assert.True(Stand.Pump(() => Stand.Server.Messages(100).Count == 1));

                // An empty message is not sent.
                Assert.False(Model.CurrentPlayer.SendChatMessage(""));

                Model.LoadChatLog();
                Assert.True(recorder.Await(Events.ChatLogLoaded));
                // The loaded log holds that one message with the sender's seat colour, Blue for
                // the current player's seat.
                var log = (ChatMessage[])recorder.Of(Events.ChatLogLoaded)[0].Value;
                Assert.Equal("Good game", log.Single().Text);
                Assert.Equal(SeatColor.Blue, log.Single().PlayerColor);
            }
        }

        [Fact]
        public void ABugReportReachesSupport()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                Model.SubmitBug("The die is stuck", "frame 12", new byte[] { 137, 80, 78, 71 });
                // Success is reported as the BugreportSent system notice rather than an event.
                Assert.True(Stand.Pump(() => recorder.Notices(SystemNotificationCode.BugreportSent).Length > 0));
            }
            Assert.True(Stand.Received("POST support/bugs/submit {\"UserId\":1,\"Message\":\"The die is stuck\""));
        }

        [Fact]
        public void MenusOfferTheRightActionsAndEachRaisesItsEvent()
        {
            // Actions without an entry here, such as the save and add-seat actions, are only
            // listed, not run.
            var events = new Dictionary<ActionType, string>
            {
                [ActionType.Exit] = Events.ApplicationExit, [ActionType.ShowSettingsDialog] = Events.ShowSettingsDialog,
                [ActionType.LearnMore] = Events.LearnMore, [ActionType.ShowRules] = Events.ShowRules, [ActionType.GoToMenu] = Events.GoToMenu,
                [ActionType.Help] = Events.ShowHelp, [ActionType.GoToSeatDefaultCamera] = Events.SeatGoToDefaultCamera,
                [ActionType.RequestSeatColorChange] = Events.SeatRequestColorChange, [ActionType.RequestSeatCameraUpdate] = Events.SeatUpdateDefaultCamera
            };

            Stand.Load(() => Model.LoadSetup(10));
            var player = Model.CurrentPlayer;
            Assert.Equal(new[] { ActionType.SaveSetup, ActionType.SaveAndPublishSetup, ActionType.ShowSettingsDialog, ActionType.Exit }, player.GetMainActions().Select(a => a.Type));
            var seatActions = player.GetSeatActions(Model.Seats[0]);
            Assert.Equal(new[] { ActionType.RequestSeatCameraUpdate, ActionType.GoToSeatDefaultCamera, ActionType.RequestSeatColorChange, ActionType.AddSeat }, seatActions.Select(a => a.Type));

            // Actions that no menu here offers are built directly so their events are checked too.
            var more = new IAction[] { new ShowRulesAction(Model), new GoToMenuAction(Model), new ShowHelpAction(player) };
            foreach (var action in player.GetMainActions().Concat(seatActions).Concat(more).Where(a => events.ContainsKey(a.Type)))
                using (var recorder = new Recorder())
                {
                    action.Execute();
                    // The message names the action and its event, so a failure shows which one was
                    // missing.
                    Assert.True(recorder.Await(events[action.Type], 2000), action.Type + " raised no " + events[action.Type]);
                }

            using (var recorder = new Recorder())
            {
                player.QuitApp();
                Assert.True(recorder.Await(Events.ApplicationExit));
            }

            Stand.Load(() => Model.LoadDemo(100));
            // Main menus differ by mode: the demo offers a restart and LearnMore, the preview only
            // Exit.
            Assert.Equal(new[] { ActionType.RestartGame, ActionType.ShowSettingsDialog, ActionType.LearnMore }, player.GetMainActions().Select(a => a.Type));
            Stand.Load(() => Model.LoadPreview(1001));
            Assert.Equal(new[] { ActionType.Exit }, player.GetMainActions().Select(a => a.Type));
        }

        [Fact]
        public void TheHostsWebHelpersAreAnswered()
        {
            Stand.LoadTable();
            var answers = new List<IWebClient>();
            var calls = new[]
            {
                ApiExtension.CatalogGroup(3), ApiExtension.CatalogElements(ElementGroupType.Featured, 0, 10, null, new[] { GameElementType.Cards }),
                ApiExtension.GetFriends(100), ApiExtension.GetAchievements(), ApiExtension.GrantAchievements(new UserAchievement[0]),
                ApiExtension.TrackTime(100, new ApiExtension.TrackTimeRequest { Users = new[] { new ApiExtension.UserTimeInfo { UserId = 1, Minutes = 1.5 } } }),
                ApiExtension.UpdateSetupPreview(11, new byte[] { 255, 216 }), ApiExtension.MicroTxnAuthorizationResponse(1, 7, 9)
            };
            foreach (var call in calls)
            {
                // The list is locked both when adding here and when counting below, since
                // completions are collected from the handlers.
                call.OnComplete += (s, e) => { lock (answers) answers.Add((IWebClient)s); };
                call.Execute();
            }
            Assert.True(Stand.Pump(() => { lock (answers) return answers.Count == calls.Length; }));
            // TrackTime returns null for a request with no users set.
            Assert.Null(ApiExtension.TrackTime(100, new ApiExtension.TrackTimeRequest()));

            // A purchase is never authorised by the stand-in.
            Assert.Contains("\"IsAuthorized\":false", calls.Last().Result<string>());
            // Once answered, the time-tracking call appears among the requests received.
            Assert.True(Stand.Received("POST tables/100/party/current/tracktime"));
        }
    }
}
