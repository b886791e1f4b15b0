using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// A contact as the client knows it. Its properties are read on request, one or several at a
    /// time; ContactInformationChanged names the ones that changed.
    /// </summary>
    public interface IContact
    {
        SipUri SipUri { get; }

        string DisplayName { get; }

        string UserPrincipalName { get; }

        string Mail { get; }

        IEnumerable<IGroup> CustomGroups { get; }

        event EventHandler<ContactPropertiesChangedEvengArgs> ContactInformationChanged;

        Task<object> GetContactPropertyAsync(ContactPropertyType property);

        Task<IDictionary<ContactPropertyType, object>> GetContactPropertyAsync(IEnumerable<ContactPropertyType> properties);

        /// <summary>
        /// Three contact lists of the contact's organisation, in the order the client gives them.
        /// </summary>
        Task<Tuple<IContactCollection, IContactCollection, IContactCollection>> GetOrganizationInformationAsync();
    }
}
