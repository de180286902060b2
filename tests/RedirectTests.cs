/*
 * Runs the redirect helpers against a local WebApiServer seeded with two published meetings, one
 * online and one on-premises. Every message box is answered OK and its text kept. Each test gets
 * its own instance, so the constructor sets the Local environment, starts the add-in, clears
 * cached tokens and starts the server, and Dispose undoes this. The tests check the requests'
 * answers, the server's stored meetings and, through the captured log, how often a token is asked
 * for.
 */
using MinoVan.AddIns.Outlook.AzureAD;
using MinoVan.AddIns.Outlook.Configuration;
using MinoVan.AddIns.Outlook.Enums;
using MinoVan.AddIns.Outlook.Helpers;
using MinoVan.AddIns.Outlook.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WebApi;
using Xunit;

namespace MinoVan.AddIns.Outlook.Tests
{
    public class RedirectTests : IDisposable
    {
        private const string Online = "0f8fad5b-d9cb-469f-a165-70867728950e";

        private const string OnPremises = "7c9e6679-7425-40de-944b-e07fc1f90ae7";

        /// <summary>
        /// Meetings[0] is the online meeting and Meetings[1] the on-premises one; the tests read
        /// the server's list by these positions.
        /// </summary>
        private readonly WebApiServer server = new WebApiServer(new List<Meeting>
        {
            new Meeting { Id = Guid.Parse(Online), IsExchangeOnline = true, Published = true },
            new Meeting { Id = Guid.Parse(OnPremises), IsExchangeOnline = false, Published = true },
        });

        /// <summary>
        /// A single OK answers every box, because the answer index stops at the last answer given.
        /// </summary>
        private readonly MessageBoxAnswers answers = AddIn.Answer(DialogResult.OK);

        public RedirectTests()
        {
            LocalState.SetEnvironment(LocalState.EnvironmentType.Local);
            AddIn.Start(AddIn.ExchangeUser);
            AuthenticationHelper.ClearTokenCache().Wait();
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
            this.answers.Dispose();
            // Clearing SIGNIN_STANDIN keeps one test's sign-in setting from reaching the next
            // test.
            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", null);
        }

        [Fact]
        public void ToWebApplicationOpen_LogsTheUrlOfTheCurrentEnvironment()
        {
            var log = AddIn.CaptureLog();

            // Mono hands no URL to a browser, so Process.Start throws after the URL is logged.
            Record.Exception(() => Redirect.ToWebApplicationOpen("AP1"));

            // The emailaddress parameter is empty for the Exchange user started in the
            // constructor.
            Assert.Contains("Redirect.ToWebApplicationOpen:Url:http://localhost:5080/Meeting/Open?emailaddress=&meetingId=AP1", log.GetEvents().Select(e => e.RenderedMessage));
        }

        [Fact]
        public void CheckExchangeVersion_AnswersFromTheWebApi()
        {
            Assert.Equal(ExchangeVersion.ExchangeOnPremises, Redirect.ToWebApiCheckExchangeVersion(OnPremises).Result);
        }

        [Fact]
        public void UpdateMeeting_LinksTheAppointment()
        {
            var result = Redirect.ToWebApiUpdateMeeting(OnPremises, "AP1").Result;

            Assert.True(result.Success);
            Assert.Equal("AP1", this.server.Meetings[1].AppointmentId);
        }

        [Fact]
        public void CancelMeeting_UnpublishesIt()
        {
            var result = Redirect.ToWebApiCancelMeeting(Online, "AP1").Result;

            Assert.True(result.Success);
            Assert.True(result.Content);
            Assert.False(this.server.Meetings[0].Published);
        }

        [Fact]
        public void Tokens_AreAskedOnce_UntilTheyExpireOrTheCacheIsCleared()
        {
            var log = AddIn.CaptureLog();
            // Each logged request for the graph resource counts as one sign-in.
            Func<int> signIns = () => log.GetEvents().Count(e => e.RenderedMessage == "AuthenticationHelper.GetTokenForUser:Resource:https://graph.windows.net");

            Assert.Equal(ExchangeVersion.ExchangeOnline, Redirect.ToWebApiCheckExchangeVersion(Online).Result);
            Assert.True(Redirect.ToWebApiUpdateMeeting(Online, "AP1").Result.Success);
            // Both calls share one sign-in; clearing the cache below forces exactly one more.
            Assert.Equal(1, signIns());

            AuthenticationHelper.ClearTokenCache().Wait();
            Assert.Equal(ExchangeVersion.ExchangeOnline, Redirect.ToWebApiCheckExchangeVersion(Online).Result);
            Assert.Equal(2, signIns());

            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", "expired");
            AuthenticationHelper.ClearTokenCache().Wait();
            Assert.Equal(ExchangeVersion.ExchangeOnline, Redirect.ToWebApiCheckExchangeVersion(Online).Result);
            Assert.Equal(ExchangeVersion.ExchangeOnline, Redirect.ToWebApiCheckExchangeVersion(Online).Result);
            // With SIGNIN_STANDIN set to expired, each of the two calls signs in again, taking the
            // count from 2 to 4.
            Assert.Equal(4, signIns());
        }

        [Fact]
        public void CancelledSignIn_SendsNoRequest()
        {
            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", "cancel");

            Assert.Equal(ExchangeVersion.Undefined, Redirect.ToWebApiCheckExchangeVersion(Online).Result);
            Assert.False(Redirect.ToWebApiCancelMeeting(Online, "AP1").Result.Success);

            Assert.Equal(Resources.ERROR_CANCELEDAUTH, this.answers.Texts.First());

            // The online meeting staying published shows that the cancel request never reached the
            // server.
            Assert.True(this.server.Meetings[0].Published);
        }

        [Fact]
        public void FailureAnswers_GiveUndefinedOrNoSuccess()
        {
            Assert.Equal(ExchangeVersion.Undefined, Redirect.ToWebApiCheckExchangeVersion(Guid.NewGuid().ToString()).Result);
            // An ID that is not a GUID also yields Undefined rather than an exception.
            Assert.Equal(ExchangeVersion.Undefined, Redirect.ToWebApiCheckExchangeVersion("not-a-guid").Result);
            Assert.False(Redirect.ToWebApiUpdateMeeting(Guid.NewGuid().ToString(), "AP1").Result.Success);

            // The three failing calls together raise exactly two message boxes, both with
            // ERROR_UNEXPECTED.
            Assert.Equal(new[] { Resources.ERROR_UNEXPECTED, Resources.ERROR_UNEXPECTED }, this.answers.Texts);
        }
    }
}
