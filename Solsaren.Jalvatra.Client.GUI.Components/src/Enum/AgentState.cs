namespace Solsaren.Jalvatra.Client.GUI.Components.Enum
{
    /// <summary>
    /// The agent's state on a contact centre as the start/stop button shows it: formal or informal,
    /// active (started) or inactive. Only the formal states are toggled.
    /// </summary>
    public enum AgentState
    {
        FormalInactive,
        FormalActive,
        InformalInactive,
        InformalActive
    }
}
