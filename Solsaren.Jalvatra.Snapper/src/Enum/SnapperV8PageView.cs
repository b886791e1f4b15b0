namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The pages and overlays of the V8 window.
    /// </summary>
    public enum SnapperV8PageView
    {
        Dashboard,
        AgentOverview,
        CallOverview,
        AdvancedStatistics,
        CallHistory,
        MePerson,
        Numpad
    }
}
