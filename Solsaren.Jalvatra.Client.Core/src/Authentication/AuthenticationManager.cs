using Solsaren.Jalvatra.Client.Interface.Authentication;

namespace Solsaren.Jalvatra.Client.Core.Authentication
{
    /// <summary>
    /// The Core's authentication manager, registered for the views; the program asks nothing of it
    /// yet.
    /// </summary>
    internal class AuthenticationManager : IAuthenticationManager
    {
    }
}
