namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The pages of the classic menu, in the menu's order; a menu item's identifier and the page a badge is for.
    /// </summary>
    public enum OpenMenuOption
    {
        Dashboard,
        AgentStatistics,
        CallStatistics,
        WrapUp,
        CallHistory,
        AdvancedStatistics,
        Settings
    }
}
