namespace Solsaren.Jalvatra.Client.Interface.Authentication
{
    /// <summary>
    /// How an identity signs in: the Skype for Business, Teams and contact-centre hub providers.
    /// </summary>
    public interface IAuthenticationProvider
    {
    }
}
