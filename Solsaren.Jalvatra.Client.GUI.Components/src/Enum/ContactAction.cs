namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// The action chosen on a contact of the numpad results; Unknown while none is chosen.
    /// </summary>
    public enum ContactAction
    {
        Unknown
    }
}
