// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): its contact manager. An address
// in the address book (stubs/Stubs/SkypeForBusiness/AddressBook) gives that contact; any other address (a phone
// number, someone outside the organisation) a contact that has only the address and is offline.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Generic;
using Stubs.SkypeForBusiness;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public sealed class SfbContactManager : IContactManager
    {
        private readonly Dictionary<string, SfbContact> _outsiders = new(StringComparer.OrdinalIgnoreCase);

        internal SfbContactManager()
        {
        }

        public Task<IContact> GetContactBySipUriAsync(SipUri sipUri)
        {
            if (string.IsNullOrWhiteSpace(sipUri?.Uri))
            {
                throw new ArgumentException("A contact needs an address.", nameof(sipUri));
            }

            IContact contact = AddressBook.Find(sipUri.Uri);
            if (contact == null)
            {
                lock (_outsiders)
                {
                    if (!_outsiders.TryGetValue(sipUri.Uri, out var outsider))
                    {
                        outsider = new SfbContact(new SipUri(sipUri.Uri), new Dictionary<ContactPropertyType, object> { [ContactPropertyType.Availability] = AddressBook.Offline });
                        _outsiders[sipUri.Uri] = outsider;
                    }

                    contact = outsider;
                }
            }

            return Task.FromResult(contact);
        }
    }
}
