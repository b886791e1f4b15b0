namespace Solsaren.Jalvatra.Snapper.Enum
{
    /// <summary>
    /// The pages of the V8 "me" panel: my presence, and the settings.
    /// </summary>
    public enum SnapperV8MePersonPageView
    {
        MePerson,
        Settings
    }
}
