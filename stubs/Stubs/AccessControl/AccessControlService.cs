// Stand-in for the access-control token service ("feature toggle access control") that the SecurityClient stand-in
// (stubs/Stubs/Client/Security) talks to: each service opened here answers at one URL, signs the user in at its
// prompt (or lets them cancel it), and issues, refreshes, exchanges and revokes tokens that expire. A URL at which no
// service was opened answers as an unreachable one would.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Solsaren.Jalvatra.Client.Security;

namespace Stubs.AccessControl
{
    /// <summary>
    /// One access-control service. A test (or an example) opens one at a URL to play the server's part.
    /// </summary>
    public sealed class AccessControlService
    {
        private static readonly Dictionary<string, AccessControlService> _services = new(StringComparer.OrdinalIgnoreCase);

        private readonly object _lock = new();
        private readonly Dictionary<string, DateTimeOffset> _accessTokens = new(StringComparer.Ordinal);
        private readonly HashSet<string> _refreshTokens = new(StringComparer.Ordinal);

        private AccessControlService(TimeSpan tokenLifetime)
        {
            TokenLifetime = tokenLifetime;
        }

        /// <summary>
        /// How long an access token it issues is accepted.
        /// </summary>
        public TimeSpan TokenLifetime { get; }

        /// <summary>
        /// What the user does at the sign-in prompts from now on: true closes them unanswered.
        /// </summary>
        public bool UserCancelsSignIn { get; set; }

        /// <summary>
        /// Serves <paramref name="url"/> from now on with a new service whose access tokens last
        /// <paramref name="tokenLifetime"/>.
        /// </summary>
        public static AccessControlService Open(string url, TimeSpan tokenLifetime)
        {
            var service = new AccessControlService(tokenLifetime);
            lock (_services)
            {
                _services[Key(url)] = service;
            }

            return service;
        }

        /// <summary>
        /// Stops serving <paramref name="url"/>; tokens it issued are no longer accepted.
        /// </summary>
        public static void Close(string url)
        {
            lock (_services)
            {
                _services.Remove(Key(url));
            }
        }

        internal static AccessControlService Find(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            lock (_services)
            {
                return _services.TryGetValue(Key(url), out var service) ? service : null;
            }
        }

        internal TokenCache SignIn()
        {
            if (UserCancelsSignIn)
            {
                return new TokenCache("usercancel");
            }

            return Issue();
        }

        internal TokenCache Refresh(string refreshToken)
        {
            lock (_lock)
            {
                // A refresh token is good for one renewal; the new cache carries the next one.
                if (refreshToken == null || !_refreshTokens.Remove(refreshToken))
                {
                    return new TokenCache("invalid_grant");
                }
            }

            return Issue();
        }

        internal string ExchangeForTeams(string accessToken)
        {
            lock (_lock)
            {
                if (accessToken == null || !_accessTokens.TryGetValue(accessToken, out var expiration) || expiration <= DateTimeOffset.UtcNow)
                {
                    return null;
                }

                return NewToken();
            }
        }

        internal void Revoke(string refreshToken)
        {
            lock (_lock)
            {
                if (refreshToken != null)
                {
                    _refreshTokens.Remove(refreshToken);
                }
            }
        }

        internal TokenCache SignOut(TokenCache tokenCache)
        {
            lock (_lock)
            {
                if (tokenCache?.AccessToken != null)
                {
                    _accessTokens.Remove(tokenCache.AccessToken);
                }

                if (tokenCache?.RefreshToken != null)
                {
                    _refreshTokens.Remove(tokenCache.RefreshToken);
                }
            }

            return new TokenCache("loggedout");
        }

        private TokenCache Issue()
        {
            var accessToken = NewToken();
            var refreshToken = NewToken();
            var expiration = DateTimeOffset.UtcNow.Add(TokenLifetime);

            lock (_lock)
            {
                _accessTokens[accessToken] = expiration;
                _refreshTokens.Add(refreshToken);
            }

            return new TokenCache(accessToken, refreshToken, expiration);
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }

        private static string Key(string url)
        {
            return url.Trim().TrimEnd('/');
        }
    }
}
