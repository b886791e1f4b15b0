using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Models
{
    /// <summary>
    /// One endpoint of a contact as the views bind it. Type and address are copied from the
    /// client's endpoint when it is wrapped; a changed endpoint list is wrapped anew.
    /// </summary>
    public class EndpointBase : IEndpoint
    {
        public EndpointBase(Client.Interface.IEndpoint endpoint)
        {
            Type = endpoint.Type;
            Sip = endpoint.Sip;
        }

        public EndPointType Type { get; }

        public SipUri Sip { get; }
    }
}
