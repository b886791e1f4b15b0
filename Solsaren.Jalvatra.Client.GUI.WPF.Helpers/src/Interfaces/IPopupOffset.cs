/*
 * Gives CustomPopupBehavior the offsets it adds to the popup's placement point before DPI scaling.
 */
using System.ComponentModel;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers.Interfaces;

public interface IPopupOffset : INotifyPropertyChanged
{
    double PopupHorizontalOffset { get; }
    double PopupVerticalOffset { get; }
    public bool UseScaling { get; }
}
