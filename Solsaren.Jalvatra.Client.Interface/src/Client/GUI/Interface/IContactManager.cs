using System.Threading.Tasks;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// Gives the bindable contact of an address.
    /// </summary>
    public interface IContactManager
    {
        Task InitializeAsync();

        Task<IContact> GetContactBySipUriAsync(SipUri sipUri);
    }
}
