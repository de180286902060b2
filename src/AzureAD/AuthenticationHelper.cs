/*
 * Obtains delegated access tokens through interactive Microsoft identity sign-in and keeps them in
 * a process-wide dictionary keyed by resource URL. The two public getters check that dictionary
 * and call GetTokenForUser only when the entry is missing or expired. They then read the token
 * back, so a failed sign-in shows up as a null result. GetTokenForUser builds the shared client on
 * first use, and ClearTokenCache signs every account out of it and resets both static fields.
 */
using MinoVan.AddIns.Outlook.Configuration;
using MinoVan.AddIns.Outlook.Helpers;
using MinoVan.AddIns.Outlook.Properties;
using Microsoft.Identity.Client;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MinoVan.AddIns.Outlook.AzureAD
{
    class AuthenticationHelper
    {
        /// <summary>
        /// Sign-in results keyed by resource URL for the life of the process. A stored token is
        /// returned without another sign-in until it expires or ClearTokenCache empties the dictionary.
        /// </summary>
        static Dictionary<string, AuthenticationResult> tokenForUser = new Dictionary<string, AuthenticationResult>();

        /// <summary>
        /// The client that signed in, so that ClearTokenCache removes the accounts from its cache.
        /// </summary>
        static IPublicClientApplication clientApplication;

        /// <summary>
        /// Returns the cached token for the Exchange resource or signs in for the EWS scope. It
        /// yields null when sign-in fails or is canceled, because GetTokenForUser has already
        /// removed the old entry.
        /// </summary>
        public static async Task<string> GetEWSTokenForUser()
        {
            string resourceUrl = $"https://outlook.office365.com";

            // An entry whose ExpiresOn equals the current UTC time counts as expired, so a token
            // is reused only while its expiry is strictly in the future.
            if (!tokenForUser.ContainsKey(resourceUrl) || tokenForUser[resourceUrl].ExpiresOn <= System.DateTimeOffset.UtcNow)
            {
                var scopes = new[]
                {
                    $"{resourceUrl}/EWS.AccessAsUser.All",
                };

                await GetTokenForUser(resourceUrl, scopes);
            }

            return tokenForUser.ContainsKey(resourceUrl) ? tokenForUser[resourceUrl].AccessToken : null;
        }

        /// <summary>
        /// Same cache check as GetEWSTokenForUser; here the resource URL serves only as the
        /// dictionary key, since the requested scopes name no resource.
        /// </summary>
        public static async Task<string> GetGraphAccessTokenForUser()
        {
            string resourceUrl = $"https://graph.windows.net";

            if (!tokenForUser.ContainsKey(resourceUrl) || tokenForUser[resourceUrl].ExpiresOn <= System.DateTimeOffset.UtcNow)
            {
                var scopes = new[]
                {
                    "offline_access",
                    "openid",
                    "profile"
                };

                await GetTokenForUser(resourceUrl, scopes);
            }

            return tokenForUser.ContainsKey(resourceUrl) ? tokenForUser[resourceUrl].AccessToken : null;
        }

        /// <summary>
        /// Removes accounts one at a time, re-querying the list after each removal until it is
        /// empty. It uses the shared client, or a newly built client for the current environment's
        /// client id when none exists. Failures are logged and shown, not rethrown.
        /// </summary>
        public static async Task ClearTokenCache()
        {
            ThisAddIn.Log.Debug($"AuthenticationHelper.ClearTokenCache");

            try
            {
                IPublicClientApplication clientApp = clientApplication ?? PublicClientApplicationBuilder.Create(LocalState.CurrentEnvironment.ClientId)
                    .Build();

                while ((await clientApp.GetAccountsAsync()).Any())
                {
                    await clientApp.RemoveAsync((await clientApp.GetAccountsAsync()).First());
                }
            }
            catch (System.Exception ex)
            {
                ThisAddIn.Log.Error("AuthenticationHelper.ClearTokenCache:Error:" + ex.Message);
                ThisAddIn.Log.Error("AuthenticationHelper.ClearTokenCache:ErrorStackTrace:" + ex.StackTrace);
                Helper.ShowError(Resources.ERROR_UNEXPECTED);
            }
            finally
            {
                // Runs in finally so the in-memory tokens are dropped even if account removal
                // fails. The next sign-in builds its client for the environment chosen by then.
                tokenForUser.Clear();
                clientApplication = null;
            }
        }

        /// <summary>
        /// Always prompts interactively, with no silent attempt first. MSAL failures are logged and
        /// shown, with a separate message for cancellation, and leave no entry for the resource;
        /// other exceptions reach the caller.
        /// </summary>
        private static async Task GetTokenForUser(string resourceUrl, IEnumerable<string> scopes)
        {
            // Falls back to a built-in default host when no environment is selected.
            string redirectUri = $"{LocalState.CurrentEnvironment?.ApiHostName ?? "https://portal.vendor.example"}/client/oauth";

            ThisAddIn.Log.Debug($"AuthenticationHelper.GetTokenForUser:Resource:{resourceUrl}");
            ThisAddIn.Log.Debug($"AuthenticationHelper.GetTokenForUser:RedirectUri:{redirectUri}");
            ThisAddIn.Log.Debug($"AuthenticationHelper.GetTokenForUser:AuthString:https://login.windows.net/common/");
            ThisAddIn.Log.Debug($"AuthenticationHelper.GetTokenForUser:ClientId:{LocalState.CurrentEnvironment.ClientId}");

            tokenForUser.Remove(resourceUrl);

            try
            {
                PublicClientApplicationOptions applicationOptions = new PublicClientApplicationOptions();

                applicationOptions.ClientId = LocalState.CurrentEnvironment.ClientId;
                applicationOptions.RedirectUri = redirectUri;

                // Options apply only when the client is first built; later calls reuse its
                // original client id and redirect URI until ClearTokenCache resets it.
                clientApplication = clientApplication ?? PublicClientApplicationBuilder.CreateWithApplicationOptions(applicationOptions)
                    .Build();

                var authResult = await clientApplication.AcquireTokenInteractive(scopes)
                   .ExecuteAsync();

                // The expired or absent entry was removed above, so Add does not meet a
                // duplicate.
                tokenForUser.Add(resourceUrl, authResult);
            }
            catch (MsalException ex)
            {
                ThisAddIn.Log.Error("AuthenticationHelper.GetTokenForUser:AccessToken:Error:" + ex.Message);
                ThisAddIn.Log.Error("AuthenticationHelper.GetTokenForUser:AccessToken:ErrorStackTrace:" + ex.StackTrace);

                if (ex.ErrorCode == "authentication_canceled")
                {
                    Helper.ShowError(Resources.ERROR_CANCELEDAUTH);
                    return;
                }

                Helper.ShowError(Resources.ERROR_UNEXPECTED);
            }
        }
    }
}
