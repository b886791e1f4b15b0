namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The state of a call session; the contact centre sends it as text.
    /// </summary>
    public enum SessionState
    {
        UnInitialized
    }
}
