namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// Which property of a contact the views show.
    /// </summary>
    public enum ContactVisiblePropery
    {
        Name,
        Status,
        Tags,
        CustomProperty
    }
}
