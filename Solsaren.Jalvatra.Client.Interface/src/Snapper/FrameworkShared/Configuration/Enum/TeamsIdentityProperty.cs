namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// Which property of the signed-in Teams user identifies the agent, stored by name under
    /// "TeamsIdentityProperty". The settings list the values in this order; the migrations write
    /// <see cref="UPN"/> and the identity service asks for <see cref="SipUri"/>, the IM address.
    /// </summary>
    public enum TeamsIdentityProperty
    {
        ImAddress,
        UserPrincipalName,
        Email,
        SipUri = ImAddress,
        UPN = UserPrincipalName
    }
}
