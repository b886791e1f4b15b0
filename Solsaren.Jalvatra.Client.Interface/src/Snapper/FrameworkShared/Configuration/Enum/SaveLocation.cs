namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// Where screen recordings are saved, stored by name under "ScreenRecordingLocation".
    /// </summary>
    public enum SaveLocation
    {
        Local,
        SharePoint
    }
}
