namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// One capability (audio, IM, video) of the signed-in user's presence.
    /// </summary>
    public interface IPresenceCapability
    {
        PresenceCapabilityType Type { get; }
    }
}
