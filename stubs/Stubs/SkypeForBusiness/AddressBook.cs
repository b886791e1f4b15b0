// Stand-in for the address book of the Skype for Business server that the Skype for Business client stand-in
// (stubs/Stubs/Client/Adapter/SfB) signs in to: the organisation's contacts with their properties and presence, held
// in memory. A test (or an example) fills it (with phone numbers too) and changes a contact's properties as the
// contact would; every client sees the change. The client's own user is added when it signs in.
using System;
using System.Collections.Generic;
using System.Linq;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Stubs.SkypeForBusiness
{
    public static class AddressBook
    {
        /// <summary>
        /// The availability of a contact that has published none: offline.
        /// </summary>
        internal const int Offline = 18000;

        private static readonly Dictionary<string, SfbContact> _contacts = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds <paramref name="sipAddress"/> ("sip:ada@example.com") with its display name and any
        /// further properties; an address already listed takes the given values.
        /// </summary>
        public static void Add(string sipAddress, string displayName, IDictionary<ContactPropertyType, object> properties = null)
        {
            var values = new Dictionary<ContactPropertyType, object>(properties ?? new Dictionary<ContactPropertyType, object>())
            {
                [ContactPropertyType.DisplayName] = displayName
            };

            SfbContact contact;
            lock (_contacts)
            {
                if (!_contacts.TryGetValue(sipAddress, out contact))
                {
                    values.TryAdd(ContactPropertyType.Availability, Offline);
                    _contacts[sipAddress] = new SfbContact(new SipUri(sipAddress), values);
                    return;
                }
            }

            contact.Publish(values);
        }

        /// <summary>
        /// The contact changes one of its properties (null clears it); its clients are told.
        /// </summary>
        public static void Update(string sipAddress, ContactPropertyType property, object value)
        {
            var contact = Find(sipAddress) ?? throw new KeyNotFoundException($"{sipAddress} is not in the address book.");
            contact.Publish(new Dictionary<ContactPropertyType, object> { [property] = value });
        }

        /// <summary>
        /// The contact gets a phone number ("+31 20 555 0101"), listed after its other endpoints as a "tel:"
        /// address; its clients are told.
        /// </summary>
        public static void AddPhone(string sipAddress, EndPointType type, string number)
        {
            var contact = Find(sipAddress) ?? throw new KeyNotFoundException($"{sipAddress} is not in the address book.");
            var endpoints = contact.GetContactPropertyAsync(ContactPropertyType.Endpoints).Result as IEnumerable<IEndpoint> ?? Enumerable.Empty<IEndpoint>();
            var phone = new SfbEndpoint(type, new SipUri("tel:" + string.Concat(number.Where(c => c == '+' || char.IsDigit(c)))));
            contact.Publish(new Dictionary<ContactPropertyType, object> { [ContactPropertyType.Endpoints] = endpoints.Append(phone).ToList() });
        }

        public static void Remove(string sipAddress)
        {
            lock (_contacts)
            {
                _contacts.Remove(sipAddress);
            }
        }

        internal static SfbContact Find(string sipAddress)
        {
            lock (_contacts)
            {
                return sipAddress != null && _contacts.TryGetValue(sipAddress, out var contact) ? contact : null;
            }
        }

        internal static IReadOnlyList<SfbContact> Contacts()
        {
            lock (_contacts)
            {
                return _contacts.Values.ToList();
            }
        }

        /// <summary>
        /// The user of a client signs in: listed under their address (with <paramref name="displayName"/>
        /// when not listed yet), available, and able to take audio and IM.
        /// </summary>
        internal static SfbContact SignIn(SipUri address, string displayName)
        {
            SfbContact contact;
            lock (_contacts)
            {
                if (!_contacts.TryGetValue(address.Uri, out contact))
                {
                    contact = new SfbContact(address, new Dictionary<ContactPropertyType, object> { [ContactPropertyType.DisplayName] = displayName });
                    _contacts[address.Uri] = contact;
                }
            }

            contact.Publish(new Dictionary<ContactPropertyType, object>
            {
                [ContactPropertyType.Availability] = SfbSelf.Available,
                [ContactPropertyType.Activity] = null,
                [ContactPropertyType.PresenceCapabilities] = new List<object> { new SfbPresenceCapability(PresenceCapabilityType.Audio), new SfbPresenceCapability(PresenceCapabilityType.Im) }
            });

            return contact;
        }
    }
}
