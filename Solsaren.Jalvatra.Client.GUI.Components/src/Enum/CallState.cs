namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// Where a call is, from the queue (IVR, waiting, hunting an agent) to connected.
    /// </summary>
    public enum CallState
    {
        None,
        Incomming,
        IVR,
        WaitingForAgents,
        Hunting,
        Connected,
        OnHold,
        QualityMonitor
    }
}
