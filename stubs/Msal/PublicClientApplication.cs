// Stand-in for the sign-in client (Microsoft.Identity.Client). The real package signs in only against
// the identity service through a browser engine, neither of which can be had here. This one signs an
// account in for the client id and hands out a new opaque access token at each interactive sign-in.
// When the environment variable SIGNIN_STANDIN is "cancel", the sign-in is cancelled as a user closing
// the sign-in window would cancel it.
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
        private readonly string clientId;

        private PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            return new PublicClientApplicationBuilder(clientId);
        }

        public static PublicClientApplicationBuilder CreateWithApplicationOptions(PublicClientApplicationOptions options)
        {
            return new PublicClientApplicationBuilder(options.ClientId);
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication(this.clientId);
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
        private readonly List<IAccount> accounts;

        internal AcquireTokenInteractiveParameterBuilder(List<IAccount> accounts)
        {
            this.accounts = accounts;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            if (Environment.GetEnvironmentVariable("SIGNIN_STANDIN") == "cancel")
            {
                throw new MsalException("authentication_canceled", "User canceled authentication.");
            }

            if (!this.accounts.Any())
            {
                this.accounts.Add(new SignedInAccount());
            }

            return Task.FromResult(new AuthenticationResult { AccessToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) });
        }
    }

    internal class SignedInAccount : IAccount
    {
    }

    internal class PublicClientApplication : IPublicClientApplication
    {
        /// <summary>
        /// The accounts signed in during this process, by client id.
        /// </summary>
        private static readonly Dictionary<string, List<IAccount>> signedIn = new Dictionary<string, List<IAccount>>();

        private readonly List<IAccount> accounts;

        internal PublicClientApplication(string clientId)
        {
            lock (signedIn)
            {
                if (!signedIn.TryGetValue(clientId, out this.accounts))
                {
                    this.accounts = signedIn[clientId] = new List<IAccount>();
                }
            }
        }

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
            return new AcquireTokenInteractiveParameterBuilder(this.accounts);
        }
    }
}
