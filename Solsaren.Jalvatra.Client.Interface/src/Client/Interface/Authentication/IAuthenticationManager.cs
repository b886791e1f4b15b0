namespace Solsaren.Jalvatra.Client.Interface.Authentication
{
    /// <summary>
    /// The Core's authentication manager, registered for the views.
    /// </summary>
    public interface IAuthenticationManager
    {
    }
}
