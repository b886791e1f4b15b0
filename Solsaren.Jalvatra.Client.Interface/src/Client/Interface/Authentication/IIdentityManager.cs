namespace Solsaren.Jalvatra.Client.Interface.Authentication
{
    /// <summary>
    /// The Core's identity manager, registered for the views.
    /// </summary>
    public interface IIdentityManager
    {
    }
}
