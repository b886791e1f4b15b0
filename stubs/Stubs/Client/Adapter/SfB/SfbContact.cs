// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): a contact as the client gives
// it, its properties read from the address book entry it stands for (stubs/Stubs/SkypeForBusiness/AddressBook) and
// ContactInformationChanged raised with the properties that changed. A contact with a SIP address can be reached at
// it: that is its first endpoint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbContact : IContact
    {
        private readonly Dictionary<ContactPropertyType, object> _properties = new();

        internal SfbContact(SipUri sipUri, IDictionary<ContactPropertyType, object> properties)
        {
            SipUri = sipUri;
            if (sipUri.Uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
            {
                _properties[ContactPropertyType.Endpoints] = new List<IEndpoint> { new SfbEndpoint(EndPointType.SkypeForBusiness, sipUri) };
            }

            foreach (var property in properties.Where(p => p.Value != null))
            {
                _properties[property.Key] = property.Value;
            }
        }

        public event EventHandler<ContactPropertiesChangedEvengArgs> ContactInformationChanged;

        public SipUri SipUri { get; }

        public string DisplayName => Property(ContactPropertyType.DisplayName) as string;

        /// <summary>
        /// Skype for Business gives no user principal name.
        /// </summary>
        public string UserPrincipalName => null;

        public string Mail => Property(ContactPropertyType.Email) as string;

        /// <summary>
        /// The stand-in's contact list has no groups of its own.
        /// </summary>
        public IEnumerable<IGroup> CustomGroups => Enumerable.Empty<IGroup>();

        /// <summary>
        /// The property's value; a bare object when the contact has none.
        /// </summary>
        public Task<object> GetContactPropertyAsync(ContactPropertyType property)
        {
            return Task.FromResult(Property(property) ?? new object());
        }

        /// <summary>
        /// The values of the asked properties the contact has.
        /// </summary>
        public Task<IDictionary<ContactPropertyType, object>> GetContactPropertyAsync(IEnumerable<ContactPropertyType> properties)
        {
            IDictionary<ContactPropertyType, object> values = new Dictionary<ContactPropertyType, object>();
            lock (_properties)
            {
                foreach (var property in properties)
                {
                    if (_properties.TryGetValue(property, out var value))
                    {
                        values[property] = value;
                    }
                }
            }

            return Task.FromResult(values);
        }

        /// <summary>
        /// The address book holds no organisation: three empty lists.
        /// </summary>
        public Task<Tuple<IContactCollection, IContactCollection, IContactCollection>> GetOrganizationInformationAsync()
        {
            return Task.FromResult(Tuple.Create<IContactCollection, IContactCollection, IContactCollection>(new ContactCollection(), new ContactCollection(), new ContactCollection()));
        }

        /// <summary>
        /// Sets the values (null clears one) and tells the listeners which changed.
        /// </summary>
        internal void Publish(IDictionary<ContactPropertyType, object> values)
        {
            var changed = new List<ContactPropertyType>();
            lock (_properties)
            {
                foreach (var value in values)
                {
                    _properties.TryGetValue(value.Key, out var oldValue);
                    if (Equals(oldValue, value.Value))
                    {
                        continue;
                    }

                    if (value.Value == null)
                    {
                        _properties.Remove(value.Key);
                    }
                    else
                    {
                        _properties[value.Key] = value.Value;
                    }

                    changed.Add(value.Key);
                }
            }

            if (changed.Count > 0)
            {
                ContactInformationChanged?.Invoke(this, new ContactPropertiesChangedEvengArgs(changed));
            }
        }

        private object Property(ContactPropertyType property)
        {
            lock (_properties)
            {
                return _properties.TryGetValue(property, out var value) ? value : null;
            }
        }

        private sealed class ContactCollection : List<IContact>, IContactCollection
        {
        }
    }
}
