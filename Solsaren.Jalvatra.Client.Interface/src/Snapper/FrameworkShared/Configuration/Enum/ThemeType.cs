namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The colour theme offered by the general settings.
    /// </summary>
    public enum ThemeType
    {
        Light,
        Dark
    }
}
