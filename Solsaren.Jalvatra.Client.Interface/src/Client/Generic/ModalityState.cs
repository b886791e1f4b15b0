namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// The state of a conversation modality: Idle when no call is on it, Notified while it rings,
    /// Connecting, Connected. Unassignable is the value of a control not bound to a modality.
    /// </summary>
    public enum ModalityState
    {
        Idle,
        Notified,
        Connecting,
        Connected,
        Unassignable
    }
}
