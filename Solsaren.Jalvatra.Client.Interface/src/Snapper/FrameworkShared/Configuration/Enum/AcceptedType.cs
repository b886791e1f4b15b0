namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// Listed by the settings; no file names or stores a member.
    /// </summary>
    public enum AcceptedType
    {
    }
}
