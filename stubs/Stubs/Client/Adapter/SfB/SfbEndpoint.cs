// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): one way of reaching a contact, as
// the client lists it in the contact's Endpoints: the contact's own SIP address, or a phone number of the contact in
// the address book (stubs/Stubs/SkypeForBusiness/AddressBook).
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    internal sealed class SfbEndpoint : IEndpoint
    {
        internal SfbEndpoint(EndPointType type, SipUri sip)
        {
            Type = type;
            Sip = sip;
        }

        public EndPointType Type { get; }

        public SipUri Sip { get; }
    }
}
