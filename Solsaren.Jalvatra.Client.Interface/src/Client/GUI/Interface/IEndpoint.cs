using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// One way of reaching a contact (work, mobile, ...) and the address to dial.
    /// </summary>
    public interface IEndpoint
    {
        EndPointType Type { get; }

        SipUri Sip { get; }
    }
}
