namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// The one role a contact centre is shown with (the contact centre's roles may be several).
    /// </summary>
    public enum UccRole
    {
        None,
        Formal,
        CallCenterAgent,
        Informal
    }
}
