// Stand-in for a hub connection of the contact-centre (UCC) hub adapter: the connection of a UccManager to the
// attendant or dashboard hub at one address. Instead of a web socket it reaches the stand-in contact centre
// (ContactCentre) opened at that address; where none is opened it fails as a real connection times out. Its state
// goes from Uninitialized through EnsureAuthorized to CanRegister (connected) and Started (running); a connection
// that loses its contact centre becomes TemporarilyNotAvailable and, while its manager is started, comes back when
// a contact centre is opened at the address again.
using System;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    internal abstract class HubConnection : IConnectionService
    {
        protected HubConnection(UccManager manager, UccServiceInfo serviceInfo, HubType hubType)
        {
            Manager = manager;
            ServiceInfo = serviceInfo;
            Name = hubType + "Hub";
            Url = serviceInfo?.Hub ?? string.Empty;
        }

        public string Name { get; }

        public string Url { get; }

        internal UccManager Manager { get; }

        internal UccServiceInfo ServiceInfo { get; }

        internal State State { get; private set; } = State.Uninitialized;

        internal ContactCentre Centre { get; private set; }

        internal void Authorize()
        {
            if (Centre == null)
            {
                SetState(State.EnsureAuthorized);
            }
        }

        internal void Connect()
        {
            if (Centre != null)
            {
                return;
            }

            Authorize();
            var centre = ContactCentre.At(Url);
            if (centre == null)
            {
                SetState(State.TemporarilyNotAvailable);
                Manager.OnHubConnectionTimedOut(this, HubConnectionTimedOutState.TimedOut);
                return;
            }

            if (Admit(centre))
            {
                SetState(State.CanRegister);
            }
        }

        /// <summary>
        /// A connected hub runs; a dashboard also runs once it has sent the contact centre's state.
        /// </summary>
        internal void Start()
        {
            if (Centre != null && State == State.CanRegister)
            {
                SetState(State.Started);
            }
        }

        internal void Stop()
        {
            ContactCentre.Opened -= OnOpened;
            if (Centre != null)
            {
                Centre.Detach(this);
                Centre = null;
                SetState(State.Uninitialized);
            }
        }

        /// <summary>
        /// Connects again, with the manager's current security message, unless it was never initialised.
        /// </summary>
        internal void Reconnect()
        {
            if (State == State.Uninitialized)
            {
                return;
            }

            Centre?.Detach(this);
            Centre = null;
            Connect();
            if (Manager.IsStarted)
            {
                Start();
            }
        }

        /// <summary>
        /// The contact centre, connecting first if this connection was never tried (a discovered contact centre
        /// is registered without being initialised).
        /// </summary>
        internal ContactCentre Require()
        {
            if (Centre == null && (State == State.Uninitialized || State == State.EnsureAuthorized))
            {
                Connect();
            }

            return Centre ?? throw new InvalidOperationException($"{Name} {Url} is not connected ({State})");
        }

        /// <summary>
        /// The contact centre went away: the connection is lost.
        /// </summary>
        internal void Lost()
        {
            Centre = null;
            SetState(State.TemporarilyNotAvailable);
            Manager.OnHubConnectionTimedOut(this, HubConnectionTimedOutState.TimedOut);
            if (Manager.IsStarted)
            {
                ContactCentre.Opened += OnOpened;
            }
        }

        private void OnOpened(ContactCentre centre)
        {
            if (Centre != null || ContactCentre.At(Url) != centre)
            {
                return;
            }

            ContactCentre.Opened -= OnOpened;
            if (Admit(centre))
            {
                SetState(State.Started);
                Manager.OnHubConnectionTimedOut(this, HubConnectionTimedOutState.Recovered);
            }
        }

        /// <summary>
        /// The hub lets the connection in unless access control refuses the user or the credentials are wrong.
        /// </summary>
        private bool Admit(ContactCentre centre)
        {
            var securityMessage = Manager.SecurityMessage;
            if (securityMessage != null && securityMessage.FeatureToggleAccessControl
                && (!securityMessage.UserHasApplicationAccess || string.IsNullOrEmpty(securityMessage.AccessToken)))
            {
                SetState(State.Forbidden);
                return false;
            }

            var identity = ServiceInfo?.Identity;
            var credentials = (identity?.AuthenticationProvider as HubAuthenticationProvider)?.Credentials(identity);
            if (!centre.Admits(credentials))
            {
                SetState(State.BadCredentials);
                return false;
            }

            Centre = centre;
            centre.Attach(this);
            Manager.OnDisplayName(centre.DisplayName);
            return true;
        }

        internal void SetState(State state)
        {
            var oldState = State;
            if (oldState == state)
            {
                return;
            }

            State = state;
            Manager.OnStateChanged(this, oldState, state);
        }
    }

    internal sealed class AttendantHubConnection : HubConnection, IAttendantService
    {
        internal AttendantHubConnection(UccManager manager, UccServiceInfo serviceInfo)
            : base(manager, serviceInfo, HubType.Attendant)
        {
        }
    }

    internal sealed class DashboardHubConnection : HubConnection, IDashboardService
    {
        internal DashboardHubConnection(UccManager manager, UccServiceInfo serviceInfo)
            : base(manager, serviceInfo, HubType.Dashboard)
        {
        }
    }
}
