// Stand-in for the Skype for Business desktop client (Solsaren.Jalvatra.Client.Adapter.SfB.Client), which can't be
// had here: signed in as the user of this machine (SfbAuthenticationProvider), with that user's presence, the
// organisation's contacts (stubs/Stubs/SkypeForBusiness/AddressBook) and the conversations, all held in memory.
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Stubs.SkypeForBusiness;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public class Client : IClient
    {
        private readonly IdentityModel _identity;
        private readonly SfbContactManager _contactManager;
        private readonly SfbConversationManager _conversationManager;
        private SfbSelf _self;
        private State _state = State.Uninitialized;

        public Client(IdentityModel identity)
        {
            _identity = identity ?? throw new ArgumentNullException(nameof(identity));
            _contactManager = new SfbContactManager();
            _conversationManager = new SfbConversationManager(_contactManager);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public State State => _state;

        /// <summary>
        /// The signed-in user; null until initialised.
        /// </summary>
        public ISelf Self => _self;

        public IContactManager ContactManager => _contactManager;

        public IConversationManager ConversationManager => _conversationManager;

        /// <summary>
        /// Attaches to the client, signed in with the Windows account of this machine.
        /// </summary>
        public async Task InitAsync()
        {
            // Attaching to the running client completes later, as the real client's does, so the
            // caller (the program's start) goes on first.
            await Task.Yield();
            if (_self != null)
            {
                return;
            }

            var provider = _identity.AuthenticationProvider as SfbAuthenticationProvider ??
                throw new InvalidOperationException("Skype for Business signs in only through an SfbAuthenticationProvider.");

            var me = AddressBook.SignIn(provider.SignInAddress(), Environment.UserName);
            _self = new SfbSelf(me);
            _conversationManager.Me = me;
            SetState(State.Started);
        }

        /// <summary>
        /// The client is connected once signed in.
        /// </summary>
        public Task ConnectAsync()
        {
            return InitAsync();
        }

        public Task<bool> StartAsync()
        {
            return Task.FromResult(_state == State.Started);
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
