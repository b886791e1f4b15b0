// Stand-in for Microsoft Teams with its sign-in (Solsaren.Jalvatra.Client.Adapter.Teams.TeamsAdapter), which can't be
// had here: connecting signs the user in (through the identity's TeamsAuthenticationProvider and client id, or with
// the Teams token of the access-control sign-in), starting makes the user's presence readable, and that presence is
// kept in memory.
using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Security;

namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    public class TeamsAdapter : IClient
    {
        private readonly IdentityModel _identity;
        private readonly object _lock = new();
        private SecurityTokenManager _securityTokenManager;
        private TeamsSelf _self;
        private TeamsPresence _presence;
        private State _state = State.Uninitialized;

        public TeamsAdapter(IdentityModel identity)
        {
            _identity = identity ?? throw new ArgumentNullException(nameof(identity));
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public State State => _state;

        /// <summary>
        /// The signed-in user; null until connected.
        /// </summary>
        public ISelf Self => _self;

        /// <summary>
        /// Teams gives the program no contact list.
        /// </summary>
        public IContactManager ContactManager => null;

        /// <summary>
        /// Teams gives the program no conversations.
        /// </summary>
        public IConversationManager ConversationManager => null;

        public async Task InitAsync()
        {
            // Completes later, as the real client's does, so the caller (the program's start) goes
            // on first.
            await Task.Yield();
        }

        /// <summary>
        /// Signs the user in. With the access-control sign-in handed over
        /// (InitializeSecurityAuthentication) its Teams token is used; otherwise the identity's
        /// provider signs in under the identity's client id. A refused sign-in throws.
        /// </summary>
        public Task ConnectAsync()
        {
            var provider = _identity.AuthenticationProvider as TeamsAuthenticationProvider ??
                throw new AuthenticationException("Teams signs in only through a TeamsAuthenticationProvider.");

            SetState(State.EnsureAuthorized);
            TeamsUser account;
            try
            {
                if (_securityTokenManager != null)
                {
                    if (string.IsNullOrEmpty(_securityTokenManager.TeamsToken))
                    {
                        throw new AuthenticationException("Sign-in refused: the access-control sign-in gave no Teams token.");
                    }

                    account = provider.Account ?? throw new AuthenticationException("Sign-in cancelled: no account was picked.");
                }
                else
                {
                    account = provider.SignIn(_identity.ClientId);
                }
            }
            catch (AuthenticationException)
            {
                SetState(State.BadCredentials);
                throw;
            }

            _self = new TeamsSelf(account);
            SetState(State.CanRegister);
            return Task.CompletedTask;
        }

        /// <summary>
        /// True once started; false while the user is not signed in.
        /// </summary>
        public Task<bool> StartAsync()
        {
            if (_state != State.CanRegister && _state != State.Started)
            {
                return Task.FromResult(false);
            }

            lock (_lock)
            {
                _presence ??= new TeamsPresence(TeamsAvailability.Available, TeamsActivity.Available);
            }

            SetState(State.Started);
            return Task.FromResult(true);
        }

        /// <summary>
        /// The signed-in user's presence; null until started.
        /// </summary>
        public Task<TeamsPresence> GetPresence()
        {
            lock (_lock)
            {
                return Task.FromResult(_state == State.Started ? _presence : null);
            }
        }

        /// <summary>
        /// From the next connect on, the user is signed in to Teams with the Teams token the
        /// access-control sign-in exchanged, not through the Teams sign-in.
        /// </summary>
        public void InitializeSecurityAuthentication(SecurityTokenManager securityTokenManager)
        {
            _securityTokenManager = securityTokenManager;
        }

        /// <summary>
        /// The user changes their presence in Teams: for a test or an example.
        /// </summary>
        public void SetPresence(TeamsAvailability availability, TeamsActivity activity)
        {
            lock (_lock)
            {
                _presence = new TeamsPresence(availability, activity);
            }
        }

        private void SetState(State newState)
        {
            var oldState = _state;
            if (oldState == newState)
            {
                return;
            }

            _state = newState;
            StateChanged?.Invoke(this, new StateChangedEventArgs(oldState, newState));
        }
    }
}
