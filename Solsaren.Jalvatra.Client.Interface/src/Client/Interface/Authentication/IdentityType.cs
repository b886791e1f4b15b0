namespace Solsaren.Jalvatra.Client.Interface.Authentication
{
    /// <summary>
    /// The kind of identity. An IdentityModel made without one keeps 0, no particular kind.
    /// </summary>
    public enum IdentityType
    {
        /// <summary>
        /// A Teams user; the program writes Teams, the plug-in TeamsUser.
        /// </summary>
        Teams = 1,
        TeamsUser = Teams
    }
}
