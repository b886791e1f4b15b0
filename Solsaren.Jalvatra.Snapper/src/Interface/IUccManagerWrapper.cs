using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.Interface
{
    /// <summary>
    /// One configured contact centre with the ones it discovered (implemented by
    /// UccManagerWrapper).
    /// </summary>
    public interface IUccManagerWrapper
    {
        IUccManager UccManager { get; }

        List<IUccManager> DiscoveredUccManagers { get; set; }

        Task UccManagerRegister();

        Task Discover(string agent);

        Task GetCallOnBehalfEndpoints();

        void RemoveDiscoveredUccManagers();
    }
}
