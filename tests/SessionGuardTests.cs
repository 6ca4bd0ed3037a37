/*
 * Checks that the session guards raise library events in two cases: a sign-in with an empty
 * password, and a seat join on table 200. Each test reloads a table first and records events only
 * after that reload.
 */
using Ralvitra.Client.Extensions;
using Xunit;
using static Ralvitra.Client.Model;

namespace Ralvitra.Client.Tests
{
    /// <summary>
    /// The session guards fire on the stand-in's 401 and 550 answers.
    /// </summary>
    public class SessionGuardTests : StandTest
    {
        [Fact]
        public void ARefusedSignInAsksForAuthentication()
        {
            Stand.LoadTable();
            using (var recorder = new Recorder())
            {
                // The password is empty.
                ApiExtension.Login("hanna", "").Execute();
                Assert.True(recorder.Await(Events.AuthenticationRequired));
            }
        }

        [Fact]
        public void JoiningASecondTableHitsTheSessionLimit()
        {
            // Table 200 here, while LoadTable and the other tests use table 100.
            Stand.Load(() => Model.LoadTable(200));
            using (var recorder = new Recorder())
            {
                // Join still returns true. The refusal shows up only as the event and as the seat
                // staying empty after the recorder is disposed.
                Assert.True(Model.Seats[1].Join());
                Assert.True(recorder.Await(Events.SessionLimitsAchieved));
            }
            Assert.Null(Model.Seats[1].PlayerId);
        }
    }
}
