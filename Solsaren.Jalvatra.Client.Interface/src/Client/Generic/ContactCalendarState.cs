namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// A contact's calendar state as the client gives it. No reader tells the states apart, so
    /// only the state of a contact without a calendar is named.
    /// </summary>
    public enum ContactCalendarState
    {
        Unknown
    }
}
