/*
 * Checks how SecurityTokenManager works out the sign-in state (access flag, toggle and access
 * token) from its access-control toggle and the TokenCache last assigned to it. Each test gets its
 * own access-control service, opened in the constructor on a URL made unique by a GUID and closed
 * in Dispose, and a SecurityClient pointed at that URL. Tests acquire, renew, revoke or log out
 * through the client, assign the resulting cache to the manager, and only then read GetCurrent.
 * Switches on the service, such as UserCancelsSignIn, decide whether the client gets tokens or an
 * error cache.
 */
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Security;
using Stubs.AccessControl;
using Xunit;

namespace Snapper.Tests.Identity
{
    /// <summary>
    /// The sign-in state the security service sends to App, the tray and the contact centres, as
    /// the token manager works it out from the tokens of the access-control sign-in.
    /// </summary>
    public class SecurityTokenManagerTests : IDisposable
    {
        /// <summary>
        /// xunit builds the class once per test, so the GUID in the path gives each test a service
        /// of its own on the shared port.
        /// </summary>
        private readonly string _url = $"http://127.0.0.1:5081/accesscontrol/{Guid.NewGuid():N}";
        private readonly AccessControlService _service;
        private readonly SecurityClient _client;

        public SecurityTokenManagerTests()
        {
            // The one-hour lifetime keeps fresh tokens valid for a whole test. Only the cache
            // built with a past expiry is ever expired.
            _service = AccessControlService.Open(_url, TimeSpan.FromHours(1));
            _client = new SecurityClient(_url);
        }

        /// <summary>
        /// Closing by the same URL ends the service this instance opened.
        /// </summary>
        public void Dispose() => AccessControlService.Close(_url);

        [Fact]
        public void AccessControlOff_GivesAccessWithoutSigningIn()
        {
            // With the toggle off no cache is ever assigned, and access is still given.
            var current = new SecurityTokenManager(_client, false).GetCurrent();

            Assert.True(current.UserHasApplicationAccess);
            Assert.False(current.FeatureToggleAccessControl);
            Assert.Null(current.AccessToken);
        }

        [Fact]
        public async Task AccessControlOn_GivesAccessOnlyWhileAValidTokenIsHeld()
        {
            var manager = new SecurityTokenManager(_client, true);
            // With the toggle on and no cache assigned yet, there is no access.
            Assert.False(manager.GetCurrent().UserHasApplicationAccess);

            // ServiceLoginAsync at start.
            manager.TokenCache = await _client.AcquireTokenAsync("Sign in", SecurityStatusType.ApplicationStart);
            var signedIn = manager.GetCurrent();
            Assert.True(signedIn.UserHasApplicationAccess);
            Assert.True(signedIn.FeatureToggleAccessControl);
            Assert.Equal(manager.TokenCache.AccessToken, signedIn.AccessToken);

            // The renewal before expiry replaces the cache; the new token is the current one.
            manager.TokenCache = await _client.AcquireRefreshTokenAsync(manager.TokenCache.RefreshToken);
            var renewed = manager.GetCurrent();
            Assert.True(renewed.UserHasApplicationAccess);
            // The renewed token differs from the first one, which shows GetCurrent reads the cache
            // assigned last.
            Assert.NotEqual(signedIn.AccessToken, renewed.AccessToken);

            // A token past its expiry, as when renewal did not happen in time, gives no access.
            manager.TokenCache = new TokenCache(renewed.AccessToken, manager.TokenCache.RefreshToken, DateTimeOffset.UtcNow.AddSeconds(-1));
            Assert.False(manager.GetCurrent().UserHasApplicationAccess);
            Assert.Null(manager.GetCurrent().AccessToken);
        }

        [Fact]
        public async Task ErrorCaches_GiveNoAccess_CancelAndAFailedRenewalAlike()
        {
            var manager = new SecurityTokenManager(_client, true);
            // This is set before the acquire so that the service answers with an error cache
            // instead of tokens.
            _service.UserCancelsSignIn = true;

            manager.TokenCache = await _client.AcquireTokenAsync("Sign in", SecurityStatusType.ApplicationStart);
            // What SecurityService reads to close the program.
            Assert.Equal("usercancel", manager.TokenCache.ErrorMessage);
            Assert.False(manager.GetCurrent().UserHasApplicationAccess);
            Assert.Null(manager.GetCurrent().AccessToken);

            _service.UserCancelsSignIn = false;
            var signedIn = await _client.AcquireTokenAsync("Sign in", SecurityStatusType.ApplicationRuntime);
            // Revoking first makes the renewal with that refresh token fail, which gives an error
            // cache.
            await _client.RevokeRefreshToken(signedIn.RefreshToken);
            manager.TokenCache = await _client.AcquireRefreshTokenAsync(signedIn.RefreshToken);
            Assert.True(manager.TokenCache.IsError);
            Assert.False(manager.GetCurrent().UserHasApplicationAccess);
        }

        [Fact]
        public async Task EachMessageIsNew_SoTakingAccessAwayBeforeAPromptLeavesTheStateAlone()
        {
            var manager = new SecurityTokenManager(_client, true);
            manager.TokenCache = await _client.AcquireTokenAsync("Sign in", SecurityStatusType.ApplicationStart);

            // ServiceLoginAsync and ServiceLogoutAsync change the message they send.
            var sent = manager.GetCurrent();
            // Only the returned message is changed. The next GetCurrent builds a new one that
            // still shows access.
            sent.UserHasApplicationAccess = false;

            Assert.True(manager.GetCurrent().UserHasApplicationAccess);
        }

        [Fact]
        public async Task SwitchingAccessControlOff_AfterSignOut_GivesAccessWithoutToken_AndOnAgainNeedsASignIn()
        {
            var manager = new SecurityTokenManager(_client, true);
            manager.TokenCache = await _client.AcquireTokenAsync("Sign in", SecurityStatusType.ApplicationStart);

            // OnCommitUpdateEvent, FeatureToggleAccessControl set to false.
            manager.UpdateFeatureToggleAccessControlProperty(false);
            manager.TokenCache = await _client.Logout(manager.TokenCache, "Sign out", SecurityStatusType.ApplicationRuntime);
            manager.TokenCache = new TokenCache("loggedout");
            var off = manager.GetCurrent();
            Assert.True(off.UserHasApplicationAccess);
            Assert.False(off.FeatureToggleAccessControl);
            Assert.Null(off.AccessToken);

            // With the same cache still held, turning the toggle back on gives no access until a
            // valid cache is assigned.
            manager.UpdateFeatureToggleAccessControlProperty(true);
            Assert.False(manager.GetCurrent().UserHasApplicationAccess);
        }
    }
}
