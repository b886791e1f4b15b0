/*
 * Audio, instant messaging or video, as an IPresenceCapability reports it.
 */
namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public enum PresenceCapabilityType
    {
        Audio,
        Im,
        Video
    }
}
