using Solsaren.Jalvatra.Client.Interface.Authentication;

namespace Solsaren.Jalvatra.Client.Core.Authentication
{
    /// <summary>
    /// The Core's identity manager, registered for the views; the program asks nothing of it yet.
    /// </summary>
    internal class IdentityManager : IIdentityManager
    {
    }
}
