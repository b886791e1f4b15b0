namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// An agent's presence. The contact centre's agent counts compare these names as text
    /// ("Available", "Busy", "InACall", "InAMeeting", "DoNotDisturb", "Away", "Offline"). OnLine
    /// and
    /// Break are the Teams plug-in's own states for do not disturb and away.
    /// </summary>
    public enum Presence
    {
        Unknown,
        Offline,
        Available,
        OnLine,
        Busy,
        InACall,
        InAMeeting,
        DoNotDisturb,
        Away,
        Break
    }
}
