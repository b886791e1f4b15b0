namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// The kind of a notification, which decides its look. One sender writes error in lower case;
    /// it is the same value as Error.
    /// </summary>
    public enum NotificationType
    {
        Unknown,
        Information,
        Confirm,
        Alert,
        Warning,
        Error,
        error = Error,
        Critical,
        Exception
    }
}
