namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The kind of SharePoint recordings go to, stored by name under "SharePointLocation", where
    /// the SharePoint connector compares it with these names.
    /// </summary>
    public enum SharePointLocation
    {
        Onpremise,
        Online
    }
}
