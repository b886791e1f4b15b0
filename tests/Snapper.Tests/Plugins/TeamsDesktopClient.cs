using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;
using Solsaren.Jalvatra.Plugin.TeamsPresence;

namespace Snapper.Tests.Plugins
{
    /// <summary>
    /// The Teams desktop client as the IM provider Office talks to (Microsoft.Office.Uc): it answers
    /// integration version 15, hands out its client, and the user's own contact pushes the changes
    /// of its availability and activity to the subscriptions that hold it. Once gone, every read
    /// fails as a COM call to a client that quit does.
    /// </summary>
    internal sealed class TeamsDesktopClient : UCOfficeIntegration, LyncClient, Self, ContactManager
    {
        public OwnContact Me { get; } = new OwnContact();

        public List<Subscription> Subscriptions { get; } = new List<Subscription>();

        Self LyncClient.Self => this;

        ContactManager LyncClient.ContactManager => this;

        Contact Self.Contact => Me;

        /// <summary>
        /// OfficeIMClient as the plug-in holds it once ConnectToIMClient found this client. Finding
        /// it takes the registry and COM of a Windows PC with Teams (EnsureOI), so the test hands it
        /// over as EnsureOI keeps it, and connects as ConnectToIMClient does.
        /// </summary>
        public OfficeIMClient Connect()
        {
            var client = new OfficeIMClient();
            typeof(OfficeIMClient).GetField("_officeIntegration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, this);
            typeof(OfficeIMClient).GetMethod("ConnectToIMClientClientInterface", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, null);
            client.IMConnectionState.NewState = ConnectionState.Connected;
            return client;
        }

        public string GetAuthenticationInfo(string version)
        {
            return version == "15.0.0.0" ? "<authenticationinfo>" : string.Empty;
        }

        public object GetInterface(string version, OIInterface interfaceType)
        {
            return interfaceType == OIInterface.oiInterfaceILyncClient ? this : throw new ArgumentOutOfRangeException(nameof(interfaceType));
        }

        public ContactSubscription CreateSubscription()
        {
            var subscription = new Subscription();
            Subscriptions.Add(subscription);
            return subscription;
        }
    }

    internal sealed class OwnContact : Contact
    {
        private int _availability = 18500;
        private string _activity = string.Empty;

        public event ContactInformationChangedEventHandler OnContactInformationChanged;

        public bool Gone { get; set; }

        public int Listeners => OnContactInformationChanged?.GetInvocationList().Length ?? 0;

        internal List<Subscription> Subscriptions { get; } = new List<Subscription>();

        /// <summary>
        /// The user sets their presence in Teams; the subscribed kinds of it are pushed.
        /// </summary>
        public void Change(int availability, string activity)
        {
            _availability = availability;
            _activity = activity;

            var subscribed = Subscriptions.Where(subscription => subscription.Subscribed)
                .SelectMany(subscription => subscription.ContactInformationTypes).Distinct().ToArray();
            if (subscribed.Length > 0)
            {
                OnContactInformationChanged?.Invoke(this, new Changed(subscribed));
            }
        }

        public ContactInformationDictionary BatchGetContactInformation(ContactInformationType[] contactInformationTypes)
        {
            if (Gone)
            {
                throw new COMException("The RPC server is unavailable.");
            }

            return new Information(contactInformationTypes.ToDictionary(
                type => type,
                type => type == ContactInformationType.AvailabilityNumber ? (object)_availability : _activity));
        }

        private sealed class Information : ContactInformationDictionary
        {
            private readonly Dictionary<ContactInformationType, object> _values;

            public Information(Dictionary<ContactInformationType, object> values)
            {
                _values = values;
            }

            public object this[ContactInformationType contactInformationType] => _values[contactInformationType];
        }

        private sealed class Changed : ContactInformationChangedEventData
        {
            public Changed(ContactInformationType[] changedContactInformation)
            {
                ChangedContactInformation = changedContactInformation;
            }

            public ContactInformationType[] ChangedContactInformation { get; }
        }
    }

    internal sealed class Subscription : ContactSubscription
    {
        public List<OwnContact> Contacts { get; } = new List<OwnContact>();

        public ContactInformationType[] ContactInformationTypes { get; private set; } = Array.Empty<ContactInformationType>();

        public bool Subscribed { get; private set; }

        public void AddContact(Contact contact)
        {
            var ownContact = (OwnContact)contact;
            Contacts.Add(ownContact);
            ownContact.Subscriptions.Add(this);
        }

        public void Subscribe(ContactInformationType[] contactInformationTypes)
        {
            ContactInformationTypes = contactInformationTypes;
            Subscribed = true;
        }

        public void Unsubscribe()
        {
            Subscribed = false;
        }
    }
}
