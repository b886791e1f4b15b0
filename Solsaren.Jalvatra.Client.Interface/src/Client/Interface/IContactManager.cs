/*
 * Looks up the client's contact for a SIP address, asynchronously.
 */
using System.Threading.Tasks;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    public interface IContactManager
    {
        Task<IContact> GetContactBySipUriAsync(SipUri sipUri);
    }
}
