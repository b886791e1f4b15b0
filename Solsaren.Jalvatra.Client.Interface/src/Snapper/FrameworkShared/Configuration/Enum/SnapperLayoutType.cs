namespace Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum
{
    /// <summary>
    /// The window layout, stored by name under "SnapperLayout": the classic window docked beside
    /// the client (App shows it as <see cref="Toolbar"/>), or the modern pop-up opened from the
    /// tray icon. A missing setting reads as the classic layout both in App and in the tray.
    /// </summary>
    public enum SnapperLayoutType
    {
        Classic,
        Modern,
        Toolbar = Classic,
        None = Classic,
        Tray = Modern
    }
}
