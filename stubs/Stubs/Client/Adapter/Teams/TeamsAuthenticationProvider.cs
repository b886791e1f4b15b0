// Stand-in for Microsoft Teams' sign-in (Solsaren.Jalvatra.Client.Adapter.Teams): the interactive sign-in of an
// application registered under a client id, which can't be had here. It signs in the account the user picks (by
// default the user of this machine) and keeps it for the next sign-in unless its cache is switched off.
using System;
using System.Security.Authentication;
using Solsaren.Jalvatra.Client.Interface.Authentication;

namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    public class TeamsAuthenticationProvider : IAuthenticationProvider
    {
        private readonly bool _disableAuthenticationCache;
        private TeamsUser _cachedAccount;

        public TeamsAuthenticationProvider(bool disableAuthenticationCache = false)
        {
            _disableAuthenticationCache = disableAuthenticationCache;
        }

        /// <summary>
        /// The account the user picks when the sign-in asks; a test or an example sets another.
        /// </summary>
        public TeamsUser Account { get; set; } = TeamsUser.OfThisMachine();

        /// <summary>
        /// Only an application registered under a client id may sign a user in: an id that is empty
        /// or no GUID (such as "YOUR_TEAMS_CLIENT_ID") is refused, and so is the empty GUID.
        /// </summary>
        internal TeamsUser SignIn(string clientId)
        {
            if (!Guid.TryParse(clientId, out var applicationId) || applicationId == Guid.Empty)
            {
                throw new AuthenticationException($"Sign-in refused: no application is registered under the client id '{clientId}'.");
            }

            if (_cachedAccount != null)
            {
                return _cachedAccount;
            }

            var account = Account ?? throw new AuthenticationException("Sign-in cancelled: no account was picked.");
            if (!_disableAuthenticationCache)
            {
                _cachedAccount = account;
            }

            return account;
        }
    }
}
