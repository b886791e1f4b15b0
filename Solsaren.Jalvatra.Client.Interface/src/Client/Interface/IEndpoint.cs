using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// One way of reaching a contact, as the client gives it in the contact's Endpoints property:
    /// its kind and the address to dial (the GUI models' EndpointBase copies both).
    /// </summary>
    public interface IEndpoint
    {
        EndPointType Type { get; }

        SipUri Sip { get; }
    }
}
