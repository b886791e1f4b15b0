using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// The signed-in user of the client.
    /// </summary>
    public interface ISelf
    {
        IContact Me { get; }

        Task ChangePresenceAsync(Status status);
    }
}
