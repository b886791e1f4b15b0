/*
 * Handles sign-in, sign-out and access-token renewal, using the access-control toggle and URL read
 * from the general configuration module. ServiceInitAsync runs on the UI dispatcher. It logs in
 * and gets a Teams token from the current access token. For non-UCMA clients it then hands the
 * token manager to the Teams adapter and connects, before initializing the app. A dispatcher timer
 * fires about a minute before the access token expires; its handler refreshes or re-prompts,
 * broadcasts the token state through the weak-reference messenger and updates adapter connections.
 * Configuration commits that change the toggle or URL trigger logout and login, and every step
 * reads and replaces SecurityTokenManager.TokenCache.
 */
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Security;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Interface.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;


using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Linq;

namespace Solsaren.Jalvatra.Snapper.Service
{
	public class SecurityService : ISecurityService
	{
		private static readonly Logger _log = new Logger("SecurityService", false);
		private readonly SecurityClient _securityClient;
		private readonly DispatcherTimer _accessTokenExpirationTimer;
		private readonly IClient _client;
		private readonly ICore _core;
		private readonly ClientType _clientType;
		private readonly IIdentityService _identityService;
		private bool _featureToggleAccessControl;
		private string _featureToggleAccessControlUrl;

		public SecurityService(IClient client, ICore core)
		{
			_client = client;
			_core = core;

			var generalModule = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
			// A missing ClientType setting falls back to the UCMA name; text that does not parse
			// leaves _clientType at the enum's default value.
			System.Enum.TryParse(generalModule.Value("ClientType")?.Value ?? ClientType.UCMA.ToString(), out _clientType);

			_identityService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IIdentityService>();

			_featureToggleAccessControl = generalModule.GetBool("FeatureToggleAccessControl");
			_featureToggleAccessControlUrl = generalModule.Value("FeatureToggleAccessControlUrl").Value.ToString();
			_securityClient = new SecurityClient(_featureToggleAccessControlUrl);

			// The timer is bound to the application dispatcher, so its ticks run on the UI thread.
			_accessTokenExpirationTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
			_accessTokenExpirationTimer.Tick += OnAccessTokenExpirationTick;
			// Built after _securityClient because the token manager wraps that client.
			SecurityTokenManager = new SecurityTokenManager(_securityClient, _featureToggleAccessControl);

			generalModule.CommitUpdateEvent += OnCommitUpdateEvent;
		}

		public SecurityTokenManager SecurityTokenManager { get; }

		public async Task ServiceInitAsync(Application app)
		{
			// InvokeAsync with an async lambda yields an operation wrapping a Task; awaiting twice
			// makes the caller wait for the whole initialization, not just its dispatch.
			await await Application.Current.Dispatcher.InvokeAsync(async () =>
			{
				await ServiceLoginAsync();
				// No message is sent here because ServiceLoginAsync already sent the close message
				// on cancellation.
				if (IsLoginCancelledByUser())
				{
					return;
				}

				SecurityTokenManager.TeamsToken = await _securityClient.AcquireTeamsTokenAsync(SecurityTokenManager.GetCurrent().AccessToken);
				if (_clientType != ClientType.UCMA)
				{
					// For any non-UCMA client type, _client must be a TeamsAdapter or this cast
					// throws.
					var teamsAdapter = (TeamsAdapter)_client;
					teamsAdapter.InitializeSecurityAuthentication(SecurityTokenManager);

					await _client.ConnectAsync();
					await _client.StartAsync();

					_core.Setup(_client.Self, null, null);
					// The current state is passed as both old and new state.
					WeakReferenceMessenger.Default.Send(new Messages.ClientStateChangedMessage(_client.State, _client.State));
				}

				await ((App)app).Initialize();
			}, DispatcherPriority.Loaded);
		}

		public async Task ServiceLoginAsync()
		{
			// Stopping the timer first keeps a tick from running renewal while the interactive
			// sign-in is open.
			_accessTokenExpirationTimer.Stop();

			var securityMessage = SecurityTokenManager.GetCurrent();
			// Receivers get an access-revoked message before the sign-in prompt appears.
			securityMessage.UserHasApplicationAccess = false;
			WeakReferenceMessenger.Default.Send(securityMessage);

			var signInMessage = Resources.Properties.Resources.ResourceManager.GetString(nameof(Resources.Properties.Resources.Service_Security_SignIn), System.Threading.Thread.CurrentThread.CurrentUICulture);
			SecurityTokenManager.TokenCache = await _securityClient.AcquireTokenAsync(signInMessage, SecurityStatusType.ApplicationStart);
			if (IsLoginCancelledByUser(true))
			{
				return;
			}

			// The timer restarts only after a sign-in that was not cancelled; on cancellation it
			// stays stopped.
			SetInterval(SecurityTokenManager.TokenCache.AccessTokenExpiration);
			WeakReferenceMessenger.Default.Send(SecurityTokenManager.GetCurrent());
			_accessTokenExpirationTimer.Start();
		}

		public async Task ServiceLogoutAsync(bool isClosingApplication = false)
		{
			_accessTokenExpirationTimer.Stop();

			// With access control off, closing the application needs no sign-out.
			if (!_featureToggleAccessControl && isClosingApplication)
			{
				return;
			}

			var securityMessage = SecurityTokenManager.GetCurrent();
			securityMessage.UserHasApplicationAccess = false;
			WeakReferenceMessenger.Default.Send(securityMessage);

			// The access-revoked message has already gone out, so a missing token still leaves
			// receivers in the no-access state.
			if (SecurityTokenManager.TokenCache == null || string.IsNullOrEmpty(SecurityTokenManager.TokenCache.AccessToken))
			{
				_log.Warn("ServiceLogoutAsync cannot logout with missing token");
				return;
			}

			var signOutMessage = Resources.Properties.Resources.ResourceManager.GetString(nameof(Resources.Properties.Resources.Service_Security_SignOut), System.Threading.Thread.CurrentThread.CurrentUICulture);
			SecurityTokenManager.TokenCache = await _securityClient.Logout(SecurityTokenManager.TokenCache, signOutMessage, SecurityStatusType.ApplicationClose);
			// When closing, the post-logout state is not broadcast and the timer stays stopped.
			if (isClosingApplication)
			{
				return;
			}

			WeakReferenceMessenger.Default.Send(SecurityTokenManager.GetCurrent());
		}

		public async Task ServiceInvalidateTokensAsync()
		{
			if (SecurityTokenManager.TokenCache == null)
			{
				_log.Warn("ServiceInvalidateTokensAsync cannot invalidate (missing) token");
				return;
			}

			// Only the refresh token is revoked; TokenCache itself is left as it is.
			await _securityClient.RevokeRefreshToken(SecurityTokenManager.TokenCache.RefreshToken);
		}

		public async Task UpdateAdaptersConnection()
		{
			await _core.UpdateAdaptersConnectionAsync(SecurityTokenManager.GetCurrent(), _identityService.AgentSipUri);
		}

		private async void OnAccessTokenExpirationTick(object sender, System.EventArgs e)
		{
			_accessTokenExpirationTimer.Stop();

			// Computed before the refresh attempt, so the prompt text reflects the state before
			// this tick: a failed earlier login gives "sign-in failed", otherwise "session
			// expired".
			var hasLoginFailed = SecurityTokenManager.TokenCache == null || SecurityTokenManager.TokenCache.IsError;
			var hasRefreshToken = SecurityTokenManager.TokenCache != null && !string.IsNullOrEmpty(SecurityTokenManager.TokenCache.RefreshToken);

			if (hasRefreshToken)
			{
				SecurityTokenManager.TokenCache = await _securityClient.AcquireRefreshTokenAsync(SecurityTokenManager.TokenCache.RefreshToken);
			}

			// Falls back to an interactive sign-in when there is no refresh token or the refresh
			// returned an error. For example, a valid cache whose refresh fails gives
			// hasLoginFailed false, so the session-expired text is shown.
			if (!hasRefreshToken || SecurityTokenManager.TokenCache.IsError)
			{
				WeakReferenceMessenger.Default.Send(SecurityTokenManager.GetCurrent());

				var renewMessage = hasLoginFailed ?
					Resources.Properties.Resources.ResourceManager.GetString(nameof(Resources.Properties.Resources.Service_Security_SignInFailed), System.Threading.Thread.CurrentThread.CurrentUICulture) :
					Resources.Properties.Resources.ResourceManager.GetString(nameof(Resources.Properties.Resources.Service_Security_SessionExpired), System.Threading.Thread.CurrentThread.CurrentUICulture);

				SecurityTokenManager.TokenCache = await _securityClient.AcquireTokenAsync(renewMessage, SecurityStatusType.ApplicationRuntime);
				// Cancelling here leaves the timer stopped, so no further renewals run.
				if (IsLoginCancelledByUser(true))
				{
					return;
				}
			}

			WeakReferenceMessenger.Default.Send(SecurityTokenManager.GetCurrent());
			SetInterval(SecurityTokenManager.TokenCache.AccessTokenExpiration);

			// Adapters receive the new token before the next expiration countdown starts.
			await UpdateAdaptersConnection();

			_accessTokenExpirationTimer.Start();
		}

		/// <summary>
		/// Sets the tick to one minute before expiry. For example, expiry 10:30 UTC at 10:00 UTC
		/// gives 29 minutes. A null, past or under-a-minute expiry gives the 5-second default.
		/// </summary>
		private void SetInterval(DateTimeOffset? time)
		{
			var defaultInterval = TimeSpan.FromSeconds(5);
			var interval = defaultInterval;

			if (time.HasValue)
			{
				var adjustedTime = time.Value.ToUniversalTime();
				interval = adjustedTime.Subtract(DateTime.UtcNow.AddMinutes(1));
			}

			_accessTokenExpirationTimer.Interval = interval > TimeSpan.Zero ?
				interval :
				defaultInterval;
		}

		/// <summary>
		/// Requires TokenCache to be non-null. Cancellation is detected only by the error message
		/// "usercancel", compared case-insensitively.
		/// </summary>
		private bool IsLoginCancelledByUser(bool sendMessage = false)
		{
			if (!string.IsNullOrEmpty(SecurityTokenManager.TokenCache.ErrorMessage) && SecurityTokenManager.TokenCache.ErrorMessage.Equals("usercancel", StringComparison.OrdinalIgnoreCase))
			{
				if (sendMessage)
				{
					// Asks the tray icon to close when the user abandons sign-in.
					WeakReferenceMessenger.Default.Send(new TrayIconMessage("close", null));
				}

				return true;
			}

			return false;
		}

		private async void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
		{
			// no settings updates
			if (eventArgs.CommitUpdates == null || !eventArgs.CommitUpdates.Any())
			{
				return;
			}

			// Only entries of type Update are considered, and the first match by name is used.
			var featureToggleAccessControlUpdate = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Update && u.ConfigurableItem.Name.Equals("FeatureToggleAccessControl", StringComparison.OrdinalIgnoreCase));
			if (featureToggleAccessControlUpdate != null)
			{
				// The configured value must parse as a boolean, or bool.Parse throws.
				var newFeatureToggleAccessControl = bool.Parse((featureToggleAccessControlUpdate.ConfigurableItem as ConfigurableValue).Value);
				if (newFeatureToggleAccessControl != _featureToggleAccessControl)
				{
					_featureToggleAccessControl = newFeatureToggleAccessControl;
					SecurityTokenManager.UpdateFeatureToggleAccessControlProperty(_featureToggleAccessControl);
					if (_featureToggleAccessControl)
					{
						await ServiceLoginAsync();
						if (_clientType != ClientType.UCMA)
						{
							var teamsAdapter = (TeamsAdapter)_client;
							teamsAdapter.InitializeSecurityAuthentication(SecurityTokenManager);
						}
					}
					else
					{
						await ServiceLogoutAsync();
						SecurityTokenManager.TokenCache = new TokenCache("loggedout");
					}

					// Runs after both enabling and disabling, so adapters pick up the new token
					// state either way.
					await UpdateAdaptersConnection();
				}
			}

			var featureToggleUrlUpdate = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Update && u.ConfigurableItem.Name.Equals("FeatureToggleAccessControlUrl", StringComparison.OrdinalIgnoreCase));
			if (featureToggleUrlUpdate != null)
			{
				var newFeatureToggleAccessControlUrl = (featureToggleUrlUpdate.ConfigurableItem as ConfigurableValue).Value;
				// The comparison ignores case, so a URL that changes only in letter case triggers
				// nothing.
				if (!_featureToggleAccessControlUrl.Equals(newFeatureToggleAccessControlUrl, StringComparison.OrdinalIgnoreCase))
				{
					_featureToggleAccessControlUrl = newFeatureToggleAccessControlUrl;

					// Logout runs before UpdateUrl, so it still goes through the old URL.
					if (_featureToggleAccessControl && SecurityTokenManager.TokenCache != null && !string.IsNullOrEmpty(SecurityTokenManager.TokenCache.AccessToken))
					{
						await ServiceLogoutAsync();
					}

					_securityClient.UpdateUrl(_featureToggleAccessControlUrl);
					if (_featureToggleAccessControl)
					{
						await ServiceLoginAsync();
					}
				}
			}
		}
	}
}
