// Stand-in for Microsoft Teams (Solsaren.Jalvatra.Client.Adapter.Teams): what a Teams user is doing, the second half
// of their presence, as the presence plug-in reads it.
namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    public enum TeamsActivity
    {
        Available,
        Away,
        BeRightBack,
        OutOfOffice,
        DoNotDisturb,
        Presenting,
        Offline,
        PresenceUnknown,
        PendingOrWorking,
        InACall,
        InAMeeting,
        InAConferenceCall,
        Unknown
    }
}
