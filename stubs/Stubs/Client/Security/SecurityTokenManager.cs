// Not a stand-in: the program's own holder of the access-control tokens. It sits beside the SecurityClient stand-in
// it is made with, because Stubs builds on the contracts (TokenCache, SecurityStatusType in
// Solsaren.Jalvatra.Client.Interface) and the Teams stand-in takes it.
using System;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Security
{
    /// <summary>
    /// Holds what the security service acquired through the access-control client (the token cache
    /// and the Teams token exchanged for it) and tells the rest of the program the sign-in state.
    /// </summary>
    public class SecurityTokenManager
    {
        private bool _featureToggleAccessControl;

        public SecurityTokenManager(SecurityClient securityClient, bool featureToggleAccessControl)
        {
            _featureToggleAccessControl = featureToggleAccessControl;
        }

        public TokenCache TokenCache { get; set; }

        public string TeamsToken { get; set; }

        /// <summary>
        /// A new message each call, so a receiver may change it: the access token while it is valid
        /// (not an error, not expired), and access for the user when access control is off or such a
        /// token is held.
        /// </summary>
        public SecurityMessage GetCurrent()
        {
            var tokenCache = TokenCache;
            var accessToken = tokenCache != null
                && !tokenCache.IsError
                && !string.IsNullOrEmpty(tokenCache.AccessToken)
                && (!tokenCache.AccessTokenExpiration.HasValue || tokenCache.AccessTokenExpiration.Value > DateTimeOffset.UtcNow) ?
                tokenCache.AccessToken :
                null;

            return new SecurityMessage(accessToken, _featureToggleAccessControl)
            {
                UserHasApplicationAccess = !_featureToggleAccessControl || accessToken != null
            };
        }

        public void UpdateFeatureToggleAccessControlProperty(bool featureToggleAccessControl)
        {
            _featureToggleAccessControl = featureToggleAccessControl;
        }
    }
}
