namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// What a notification message asks of the notification list. A new notice is sent with the
    /// default action, None or AddMessage; all of them add it, so they are the same value as Add.
    /// </summary>
    public enum ChangeActionType
    {
        Add,
        None = Add,
        AddMessage = Add,
        Remove,
        ClearAll
    }
}
