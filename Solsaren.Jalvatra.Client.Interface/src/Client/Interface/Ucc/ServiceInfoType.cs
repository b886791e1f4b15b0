namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// What a hub service of a contact centre serves.
    /// </summary>
    public enum ServiceInfoType
    {
        Dashboard,
        CallControl,
        RemotePresence
    }
}
