namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// What the text filter of the advanced statistics (V8) looks in: a row's skill or its agent.
    /// </summary>
    public enum AdvStatisticsFilterTypeV8
    {
        Skill,
        Agent
    }
}
