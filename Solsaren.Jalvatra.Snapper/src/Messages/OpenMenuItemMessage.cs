/*
 * Message asking for a menu item to open, carrying the view model to show.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.Messages;

public class OpenMenuItemMessage
{
    public OpenMenuItemMessage(ObservableRecipient option)
    {
        ViewModel = option;
    }

    public ObservableRecipient ViewModel { get; }
}
