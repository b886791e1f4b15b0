namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// The kind of a dialogue as the views show it: its channel (call, chat, e-mail, ...), its
    /// origin (inbound, outbound, dialers) and the statistics' queue kinds. ANY stands for all of
    /// them in the statistics.
    /// </summary>
    public enum ExtendedModalityType
    {
        Unknown,
        ANY,
        Error,
        Call,
        Phone,
        Audio,
        Chat,
        Email,
        EmailPush,
        Workitem,
        VoiceMail,
        Inbound,
        Outbound,
        CampaignDialer,
        AutonomousDialer,
        ChatQueue,
        EmailQueue
    }
}
