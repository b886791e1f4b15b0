// Stand-in for Microsoft Teams (Solsaren.Jalvatra.Client.Adapter.Teams): a Teams account as the sign-in gives it, the
// user principal name, mail and SIP address of the user, which the adapter's Self is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    /// <summary>
    /// A Teams account. Any of its addresses may be missing (null), as in a directory that does not
    /// fill them all.
    /// </summary>
    public class TeamsUser : IContact
    {
        public TeamsUser(string userPrincipalName, string mail, string sipAddress, string displayName)
        {
            UserPrincipalName = userPrincipalName;
            Mail = mail;
            SipUri = sipAddress == null ? null : new SipUri(sipAddress);
            DisplayName = displayName;
        }

        /// <summary>
        /// The account's details do not change while it is signed in, so this is never raised.
        /// </summary>
        public event EventHandler<ContactPropertiesChangedEvengArgs> ContactInformationChanged
        {
            add { }
            remove { }
        }

        public SipUri SipUri { get; }

        public string DisplayName { get; }

        public string UserPrincipalName { get; }

        public string Mail { get; }

        /// <summary>
        /// Teams keeps no contact groups for the adapter.
        /// </summary>
        public IEnumerable<IGroup> CustomGroups => Enumerable.Empty<IGroup>();

        /// <summary>
        /// The user of this machine, as the sign-in offers it when nobody picked another account.
        /// </summary>
        internal static TeamsUser OfThisMachine()
        {
            var address = $"{Environment.UserName}@{Environment.UserDomainName}".ToLowerInvariant();
            return new TeamsUser(address, address, $"sip:{address}", Environment.UserName);
        }

        /// <summary>
        /// The account's display name, mail and SIP address; any other property, and a missing one,
        /// is a bare object.
        /// </summary>
        public Task<object> GetContactPropertyAsync(ContactPropertyType property)
        {
            return Task.FromResult(Property(property) ?? new object());
        }

        public Task<IDictionary<ContactPropertyType, object>> GetContactPropertyAsync(IEnumerable<ContactPropertyType> properties)
        {
            IDictionary<ContactPropertyType, object> values = new Dictionary<ContactPropertyType, object>();
            foreach (var property in properties.Distinct())
            {
                var value = Property(property);
                if (value != null)
                {
                    values[property] = value;
                }
            }

            return Task.FromResult(values);
        }

        /// <summary>
        /// The adapter reads no organisation from Teams: three empty lists.
        /// </summary>
        public Task<Tuple<IContactCollection, IContactCollection, IContactCollection>> GetOrganizationInformationAsync()
        {
            return Task.FromResult(Tuple.Create<IContactCollection, IContactCollection, IContactCollection>(new NoContacts(), new NoContacts(), new NoContacts()));
        }

        private object Property(ContactPropertyType property)
        {
            switch (property)
            {
                case ContactPropertyType.DisplayName:
                    return DisplayName;
                case ContactPropertyType.Email:
                case ContactPropertyType.EmailAddress:
                    return Mail;
                case ContactPropertyType.ImAddress:
                    return SipUri?.FriendlyUri;
                default:
                    return null;
            }
        }

        private sealed class NoContacts : List<IContact>, IContactCollection
        {
        }
    }
}
