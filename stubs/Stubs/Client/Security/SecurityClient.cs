// Stand-in for the client of the access-control token service (Solsaren.Jalvatra.Client.Security.SecurityClient),
// whose service can't be had here: it asks the AccessControlService stand-in opened at its URL
// (stubs/Stubs/AccessControl) to sign the user in, renew, exchange for a Teams token, revoke and sign out. A URL
// with no service behind it gives an error cache, as a service that does not answer would.
using System.Threading.Tasks;
using Stubs.AccessControl;

namespace Solsaren.Jalvatra.Client.Security
{
    public class SecurityClient
    {
        private string _url;

        public SecurityClient(string url)
        {
            _url = url;
        }

        public void UpdateUrl(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Shows the sign-in with <paramref name="message"/>; "usercancel" when the user closes it.
        /// </summary>
        public Task<TokenCache> AcquireTokenAsync(string message, SecurityStatusType statusType)
        {
            var service = AccessControlService.Find(_url);
            return Task.FromResult(service == null ? Unreachable() : service.SignIn());
        }

        public Task<TokenCache> AcquireRefreshTokenAsync(string refreshToken)
        {
            var service = AccessControlService.Find(_url);
            return Task.FromResult(service == null ? Unreachable() : service.Refresh(refreshToken));
        }

        /// <summary>
        /// The Teams token exchanged for a valid access token; null when the service refuses it.
        /// </summary>
        public Task<string> AcquireTeamsTokenAsync(string accessToken)
        {
            return Task.FromResult(AccessControlService.Find(_url)?.ExchangeForTeams(accessToken));
        }

        public Task RevokeRefreshToken(string refreshToken)
        {
            AccessControlService.Find(_url)?.Revoke(refreshToken);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the session of <paramref name="tokenCache"/>; the cache returned says "loggedout".
        /// </summary>
        public Task<TokenCache> Logout(TokenCache tokenCache, string message, SecurityStatusType statusType)
        {
            var service = AccessControlService.Find(_url);
            return Task.FromResult(service == null ? Unreachable() : service.SignOut(tokenCache));
        }

        private TokenCache Unreachable()
        {
            return new TokenCache($"The access-control service at '{_url}' does not answer.");
        }
    }
}
