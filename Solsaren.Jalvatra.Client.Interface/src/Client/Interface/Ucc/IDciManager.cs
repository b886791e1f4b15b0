using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// Dials out through the contact centre (direct call initiation).
    /// </summary>
    public interface IDciManager
    {
        Task DialAsync(string agentSipUri, string endpoint);
    }
}
