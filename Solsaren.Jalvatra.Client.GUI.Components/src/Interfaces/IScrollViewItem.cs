namespace Solsaren.Jalvatra.Client.GUI.Components.Interfaces
{
    /// <summary>
    /// An item of a list shown in an <see cref="Controls.ExtendedScrollViewer"/>, which tells it
    /// whether it is on screen.
    /// </summary>
    public interface IScrollViewItem
    {
        bool IsInView { get; set; }
    }
}
