/*
 * Opens the companion web application in the user's default browser and calls its REST API for the
 * current Outlook user. The ToWebApplication methods build a URL from
 * LocalState.CurrentEnvironment.WebHostName plus query parameters, log it and pass it to
 * Process.Start. The ToWebApi methods first get a Graph access token (update and cancel also get
 * an EWS token through getToken). They then send a RestSharp request to ApiHostName with that
 * token as a Bearer header and unwrap the JsonWrapper reply. Errors are logged and reported
 * through Helper.ShowError, and the caller gets ExchangeVersion.Undefined or Success = false
 * instead of an exception.
 */
using MinoVan.AddIns.Outlook.AzureAD;
using MinoVan.AddIns.Outlook.Configuration;
using MinoVan.AddIns.Outlook.Enums;
using MinoVan.AddIns.Outlook.Models;
using log4net;
using Microsoft.Office.Interop.Outlook;
using RestSharp;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MinoVan.AddIns.Outlook.Helpers
{
    /// <summary>
    /// Stateless helper: each call reads LocalState.CurrentEnvironment at the moment it runs, so a
    /// change of environment applies from the next call on.
    /// </summary>
    public static class Redirect
    {
        /// <summary>
        /// Both times are written with the round-trip "o" format, which keeps fractional seconds
        /// and ends in "Z" for values whose Kind is Utc.
        /// </summary>
        public static void ToWebApplicationCreate(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            ThisAddIn.Log.Debug($"Redirect.ToWebApplicationCreate:StartTimeUTC:{startTimeUtc}");
            ThisAddIn.Log.Debug($"Redirect.ToWebApplicationCreate:EndTimeUTC:{endTimeUtc}");

            string senderEmail = Globals.ThisAddIn.EmailAddress; // Get email from Outlook User Object
            // Any value without an '@' is replaced by an empty string, so the web application then
            // gets "emailaddress=" with no value rather than a non-SMTP address.
            if (!senderEmail.Contains('@')) senderEmail = ""; // Ist es keine email ersetzen wir den Inhalt mit einem leeren String
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationCreate:Email:" + senderEmail);

            // Only the email is percent-escaped, so for example '@' becomes "%40" and '+' becomes
            // "%2B"; the two time stamps are inserted as formatted.
            string url = LocalState.CurrentEnvironment.WebHostName + "/Meeting/CreateWithTimeframe?"
               + $"startTime={startTimeUtc.ToString("o")}&endTime={endTimeUtc.ToString("o")}"
               + $"&emailaddress={Uri.EscapeDataString(senderEmail)}";

            ThisAddIn.Log.Debug("Redirect.ToWebApplicationCreate:Url:" + url);
            Process.Start(url);
        }

        public static void ToWebApplicationOpen(string entryId)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationOpen:EntryID:" + entryId);

            string senderEmail = Globals.ThisAddIn.EmailAddress; // Get email from Outlook User Object
            if (!senderEmail.Contains('@')) senderEmail = ""; // Ist es keine email ersetzen wir den Inhalt mit einem leeren String
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationOpen:Email:" + senderEmail);

            // The entry id is appended as given, while the email goes through
            // Uri.EscapeDataString.
            string url = LocalState.CurrentEnvironment.WebHostName + "/Meeting/Open?"
                + "emailaddress=" + Uri.EscapeDataString(senderEmail)
                + "&meetingId=" + entryId;

            ThisAddIn.Log.Debug("Redirect.ToWebApplicationOpen:Url:" + url);
            Process.Start(url);
        }

        /// <summary>
        /// Unlike create and open, this URL carries no email address, and the entryId argument is
        /// sent under the name globalAppointmentId.
        /// </summary>
        public static void ToWebApplicationUpdate(string meetingId, string entryId)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationUpdate:MeetingId:" + meetingId);
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationUpdate:EntryID:" + entryId);

            string url = LocalState.CurrentEnvironment.WebHostName + "/Meeting/UpdateWithMeetingId?"
                + "globalAppointmentId=" + entryId
                + "&meetingId=" + meetingId;

            ThisAddIn.Log.Debug("Redirect.ToWebApplicationUpdate:Url:" + url);
            Process.Start(url);
        }

        public static void ToWebApplicationConvert(string entryId, string organizerEmail, DateTime? occurranceDate = null)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationConvert:EntryID:" + entryId);

            // Falls back to the signed-in user's address only when no organizer is given; unlike
            // create and open, there is no '@' check here.
            if (String.IsNullOrEmpty(organizerEmail)) organizerEmail = Globals.ThisAddIn.EmailAddress;
            ThisAddIn.Log.Debug("Redirect.ToWebApplicationConvert:OrganizerEmail:" + organizerEmail);

            string url = LocalState.CurrentEnvironment.WebHostName + "/Meeting/CreateWithAppointmentId?"
                + "emailaddress=" + Uri.EscapeDataString(organizerEmail)
                + "&globalAppointmentId=" + entryId;

            // Only the calendar date is sent; any time of day on occurranceDate is dropped by the
            // "yyyy-MM-dd" format.
            if (occurranceDate != null) url += "&occurranceDate=" + ((DateTime)occurranceDate).ToString("yyyy-MM-dd");

            ThisAddIn.Log.Debug("Redirect.ToWebApplicationConvert:Url:" + url);
            Process.Start(url);
        }

        /// <summary>
        /// Returns Undefined when the token dialog is cancelled (null token) or when any step
        /// throws; otherwise it maps Content.IsExchangeOnline from the API reply to ExchangeOnline
        /// or ExchangeOnPremises.
        /// </summary>
        public static async Task<ExchangeVersion> ToWebApiCheckExchangeVersion(string meetingId)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApiCheckExchangeVersion:MeetingID:" + meetingId);

            // Get Graph AccessToken
            string accessToken;
            try
            {
                // Result blocks the calling thread until the token task finishes; a fault in that
                // task surfaces as an AggregateException, which the catch below handles.
                accessToken = AuthenticationHelper.GetGraphAccessTokenForUser().Result;

                if (accessToken == null)
                {
                    ThisAddIn.Log.Error("Redirect.ToWebApi:User canceled Token Dialog");
                    return ExchangeVersion.Undefined;
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:ErrorStackTrace:" + ex.Message);
                ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Properties.Resources.ERROR_UNEXPECTED);
                return ExchangeVersion.Undefined;
            }

            ThisAddIn.Log.Debug("Redirect.ToWebApiCheckExchangeVersion:Hostname:" + LocalState.CurrentEnvironment.ApiHostName);

            try
            {
                var client = new RestClient(LocalState.CurrentEnvironment.ApiHostName);
                var request = new RestRequest("api/1.2.0/Version/CheckExchangeVersion", Method.GET);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                // Guid.Parse throws on an id that is not a GUID, so a malformed meetingId ends in
                // the catch below before any request is sent.
                request.AddParameter("meetingId", Guid.Parse(meetingId), ParameterType.QueryStringWithoutEncode);

                IRestResponse<JsonWrapper<ExchangeVersionResponse>> response = await client.ExecuteTaskAsync<JsonWrapper<ExchangeVersionResponse>>(request);

                ThisAddIn.Log.Debug($"Redirect.ToWebApiCheckExchangeVersion:StatusCode: {response.StatusCode}");

                // Log Error Messages
                if (response != null && response.Data != null && !response.Data.Success)
                {
                    ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:ErrorResponse:" + response.Data.ErrorMessage);
                    ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:ErrorResponseStackTrace:" + response.Data.StackTrace);
                }

                // If Data or Content is null, for example when the body is not the expected JSON,
                // the resulting NullReferenceException is caught below and yields Undefined. A
                // reply with Success false but with Content present still maps to one of the two
                // versions.
                return response.Data.Content.IsExchangeOnline
                    ? ExchangeVersion.ExchangeOnline
                    : ExchangeVersion.ExchangeOnPremises;
            }
            catch (Exception ex)
            {
                ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:Error:" + ex.Message);
                ThisAddIn.Log.Error("Redirect.ToWebApiCheckExchangeVersion:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Properties.Resources.ERROR_UNEXPECTED);
                return ExchangeVersion.Undefined;
            }
        }

        /// <summary>
        /// Sends a POST with the Graph token as Bearer and the EWS token in a custom header. The
        /// result is successful only when the HTTP status is 200 and the wrapper's Success flag is
        /// true.
        /// </summary>
        public static async Task<WebApiResult<UpdateResult>> ToWebApiUpdateMeeting(string meetingId, string entryId)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApiUpdateMeeting:MeetingID:" + meetingId);
            ThisAddIn.Log.Debug("Redirect.ToWebApiUpdateMeeting:EntryID:" + entryId);

            string resource = "api/1.2.0/meetings/update";
            ThisAddIn.Log.Debug("Redirect.ToWebApiUpdateMeeting:Resource:" + resource);
            string accessToken = null;
            string exchangeAccessToken = null;

            // Both tokens are filled by reference. If getToken fails before the Graph token is
            // set, accessToken stays null and the check below returns failure without sending a
            // request.
            getToken(ref accessToken, ref exchangeAccessToken);

            // User hat Tokenabfrage abgebrochen
            if (accessToken == null) return new WebApiResult<UpdateResult> { Success = false };

            ThisAddIn.Log.Debug("Redirect.ToWebApiUpdateMeeting:Hostname:" + LocalState.CurrentEnvironment.ApiHostName);

            try
            {
                var client = new RestClient(LocalState.CurrentEnvironment.ApiHostName);
                var request = new RestRequest(resource, Method.POST);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                // A missing EWS token is sent as an empty header value instead of leaving the
                // header out.
                request.AddHeader("ExchangeAccessToken", exchangeAccessToken ?? "");
                request.AddParameter("meetingId", Guid.Parse(meetingId), ParameterType.QueryStringWithoutEncode);
                request.AddParameter("globalAppointmentId", entryId, ParameterType.QueryStringWithoutEncode);

                IRestResponse<JsonWrapper<UpdateResult>> response = await client.ExecuteTaskAsync<JsonWrapper<UpdateResult>>(request);

                ThisAddIn.Log.Debug($"Redirect.ToWebApiUpdateMeeting:StatusCode: {response.StatusCode}");

                // Log Error Messages
                if (response != null && response.Data != null && !response.Data.Success)
                {
                    ThisAddIn.Log.Error("Redirect.ToWebApiUpdateMeeting:ErrorResponse:" + response.Data.ErrorMessage);
                    ThisAddIn.Log.Error("Redirect.ToWebApiUpdateMeeting:ErrorResponseStackTrace:" + response.Data.StackTrace);
                }

                // Content is copied even when Success is false, so a caller may receive content
                // alongside a failed result; it is null when Data is missing.
                return new WebApiResult<UpdateResult>
                {
                    Success = response.StatusCode == HttpStatusCode.OK && response?.Data?.Success == true,
                    Content = response?.Data?.Content
                };
            }
            catch (Exception ex)
            {
                ThisAddIn.Log.Error("Redirect.ToWebApiUpdateMeeting:Error:" + ex.Message);
                ThisAddIn.Log.Error("Redirect.ToWebApiUpdateMeeting:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Properties.Resources.ERROR_UNEXPECTED);
                return new WebApiResult<UpdateResult> { Success = false };
            }
        }

        /// <summary>
        /// Same flow as ToWebApiUpdateMeeting but against the unpublish resource. Content is true
        /// only when the reply's payload is true; a missing Data yields false.
        /// </summary>
        public static async Task<WebApiResult<bool>> ToWebApiCancelMeeting(string meetingId, string entryId)
        {
            ThisAddIn.Log.Debug("Redirect.ToWebApiCancelMeeting:MeetingID:" + meetingId);
            ThisAddIn.Log.Debug("Redirect.ToWebApiCancelMeeting:EntryID:" + entryId);

            string resource = "api/1.2.0/meetings/unpublish";
            ThisAddIn.Log.Debug("Redirect.ToWebApiCancelMeeting:Resource:" + resource);
            string accessToken = null;
            string exchangeAccessToken = null;

            getToken(ref accessToken, ref exchangeAccessToken);

            // User hat Tokenabfrage abgebrochen
            if (accessToken == null) return new WebApiResult<bool> { Success = false };

            ThisAddIn.Log.Debug("Redirect.ToWebApiCancelMeeting:Hostname:" + LocalState.CurrentEnvironment.ApiHostName);

            try
            {
                var client = new RestClient(LocalState.CurrentEnvironment.ApiHostName);
                var request = new RestRequest(resource, Method.POST);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddHeader("ExchangeAccessToken", exchangeAccessToken ?? "");
                request.AddParameter("meetingId", Guid.Parse(meetingId), ParameterType.QueryStringWithoutEncode);
                request.AddParameter("globalAppointmentId", entryId, ParameterType.QueryStringWithoutEncode);

                IRestResponse<JsonWrapper<bool>> response = await client.ExecuteTaskAsync<JsonWrapper<bool>>(request);

                ThisAddIn.Log.Debug($"Redirect.ToWebApiCancelMeeting:StatusCode: {response.StatusCode}");

                // Log Error Messages
                if (response != null && response.Data != null && !response.Data.Success)
                {
                    ThisAddIn.Log.Error("Redirect.ToWebApiCancelMeeting:ErrorResponse:" + response.Data.ErrorMessage);
                    ThisAddIn.Log.Error("Redirect.ToWebApiCancelMeeting:ErrorResponseStackTrace:" + response.Data.StackTrace);
                }

                return new WebApiResult<bool>
                {
                    Success = response.StatusCode == HttpStatusCode.OK && response?.Data?.Success == true,
                    Content = response?.Data?.Content == true
                };
            }
            catch (Exception ex)
            {
                ThisAddIn.Log.Error("Redirect.ToWebApiCancelMeeting:Error:" + ex.Message);
                ThisAddIn.Log.Error("Redirect.ToWebApiCancelMeeting:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Properties.Resources.ERROR_UNEXPECTED);
                return new WebApiResult<bool> { Success = false };
            }
        }

        /// <summary>
        /// Gets the Graph token and then the EWS token, blocking on each in turn. A null Graph
        /// token only adds a log entry, and the EWS request still runs. If the EWS call throws
        /// after the Graph token was set, the caller keeps the Graph token and proceeds with a null
        /// EWS token. If the Graph call throws, both refs keep the values the caller passed in.
        /// </summary>
        private static void getToken(ref string accessTokenAD, ref string accessTokenExchange)
        {
            try
            {
                accessTokenAD = AuthenticationHelper.GetGraphAccessTokenForUser().Result;
                accessTokenExchange = AuthenticationHelper.GetEWSTokenForUser().Result;

                if (accessTokenAD == null)
                {
                    ThisAddIn.Log.Error("Redirect.getToken:User canceled Token Dialog");
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.Log.Error("Redirect.getToken:ErrorStackTrace:" + ex.Message);
                ThisAddIn.Log.Error("Redirect.getToken:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Properties.Resources.ERROR_UNEXPECTED);
            }
        }

        /// <summary>
        /// Builds a percent-escaped "name|address" pair for a recipient. For Exchange ("EX")
        /// entries the ExchangeUser supplies the display name and primary SMTP address. When that
        /// lookup returns null, the recipient's own name is kept and the address stays empty.
        /// </summary>
        private static string getRecipientAsEncodedString(Recipient recipient)
        {
            string name = recipient.Name;
            string address = "";

            switch (recipient.AddressEntry.Type)
            {
                case "EX":
                    ExchangeUser exchangeUser = recipient.AddressEntry.GetExchangeUser();
                    if (exchangeUser == null) break;
                    name = exchangeUser.Name;
                    address = exchangeUser.PrimarySmtpAddress;
                    break;

                // For plain SMTP entries the entry address is used as it is. Any other entry type
                // leaves the address empty, so the result is just the name followed by the
                // separator.
                case "SMTP":
                    address = recipient.AddressEntry.Address;
                    break;
            }
            // The whole pair is escaped at once, so the separator is sent as "%7C" and spaces in
            // the name become "%20".
            return Uri.EscapeDataString(name + "|" + address);
        }
    }
}
