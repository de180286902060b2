// Stand-in for the sign-in client (Microsoft.Identity.Client). The real package signs in only against
// the identity service through a browser engine, neither of which can be had here. This one signs an
// account in to the client's own cache (each client instance keeps its own, in memory) and hands out a
// new opaque access token, valid for an hour, at each interactive sign-in. Scopes are checked as the
// identity service checks them: the OpenID Connect scopes are asked for by name alone.
// When the environment variable SIGNIN_STANDIN is "cancel", the sign-in is cancelled as a user closing
// the sign-in window would cancel it; when it is "expired", each token handed out has already expired.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public class PublicClientApplicationOptions
    {
        public string ClientId { get; set; }

        public string RedirectUri { get; set; }
    }

    public class PublicClientApplicationBuilder
    {
        public static PublicClientApplicationBuilder Create(string clientId)
        {
            return new PublicClientApplicationBuilder();
        }

        public static PublicClientApplicationBuilder CreateWithApplicationOptions(PublicClientApplicationOptions options)
        {
            return new PublicClientApplicationBuilder();
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication();
        }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        Task RemoveAsync(IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    public interface IAccount
    {
    }

    public class AuthenticationResult
    {
        public string AccessToken { get; internal set; }

        public DateTimeOffset ExpiresOn { get; internal set; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage)
        {
            this.ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        private static readonly string[] OpenIdScopes = { "openid", "profile", "offline_access", "email" };

        private readonly List<IAccount> accounts;

        private readonly IEnumerable<string> scopes;

        internal AcquireTokenInteractiveParameterBuilder(List<IAccount> accounts, IEnumerable<string> scopes)
        {
            this.accounts = accounts;
            this.scopes = scopes;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            if (Environment.GetEnvironmentVariable("SIGNIN_STANDIN") == "cancel")
            {
                throw new MsalException("authentication_canceled", "User canceled authentication.");
            }

            // Under a resource URL an OpenID Connect scope names no permission of that resource.
            if (this.scopes.Any(scope => scope.Contains("/") && OpenIdScopes.Contains(scope.Substring(scope.LastIndexOf('/') + 1))))
            {
                throw new MsalException("invalid_scope", "The provided value for the input parameter 'scope' is not valid.");
            }

            if (!this.accounts.Any())
            {
                this.accounts.Add(new SignedInAccount());
            }

            var lifetime = TimeSpan.FromHours(Environment.GetEnvironmentVariable("SIGNIN_STANDIN") == "expired" ? 0 : 1);

            return Task.FromResult(new AuthenticationResult { AccessToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray()), ExpiresOn = DateTimeOffset.UtcNow + lifetime });
        }
    }

    internal class SignedInAccount : IAccount
    {
    }

    internal class PublicClientApplication : IPublicClientApplication
    {
        /// <summary>
        /// The accounts signed in through this client.
        /// </summary>
        private readonly List<IAccount> accounts = new List<IAccount>();

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return Task.FromResult<IEnumerable<IAccount>>(this.accounts.ToList());
        }

        public Task RemoveAsync(IAccount account)
        {
            this.accounts.Remove(account);
            return Task.CompletedTask;
        }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
        {
            return new AcquireTokenInteractiveParameterBuilder(this.accounts, scopes);
        }
    }
}
