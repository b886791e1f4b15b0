using System;

namespace Solsaren.Jalvatra.Client.Security
{
    /// <summary>
    /// What one call to the access-control service gave: an access token with its expiry and the
    /// refresh token that renews it, or no tokens and the reason why ("usercancel" when the user
    /// closed the sign-in, "loggedout" after signing out).
    /// </summary>
    public class TokenCache
    {
        /// <summary>
        /// A cache without tokens; <paramref name="errorMessage"/> tells why.
        /// </summary>
        public TokenCache(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public TokenCache(string accessToken, string refreshToken, DateTimeOffset? accessTokenExpiration)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        /// <summary>
        /// When the access token stops being accepted; null when the service did not say.
        /// </summary>
        public DateTimeOffset? AccessTokenExpiration { get; }

        public bool IsError => !string.IsNullOrEmpty(ErrorMessage);

        public string ErrorMessage { get; }
    }
}
