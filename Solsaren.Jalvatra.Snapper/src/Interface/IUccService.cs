using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Snapper.Interface
{
    /// <summary>
    /// The contact centres as the settings pages handle them: created, added, registered,
    /// discovered and removed (implemented by UccService).
    /// </summary>
    public interface IUccService
    {
        IUccManager CreateUccManager(UccManagerInfo uccManagerInfo, CancellationToken token);

        void AddUccManager(IUccManager uccManager);

        /// <summary>
        /// A visibility toggle keeps the contact centre's discovered ones.
        /// </summary>
        void RemoveUccManager(IUccManager uccManager, bool visibilityToggle);

        void RemoveDiscoveredUccManagers(IUccManager uccManager);

        Task Register(IUccManager uccManager);

        Task Discover(IUccManager uccManager);

        Task GetCallOnBehalfEndpoints(IUccManager uccManager);
    }
}
