using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Base of the controls that show a contact, such as ContactAvatar and ContactPerson; the
    /// contact comes with the DataContext.
    /// </summary>
    public class ContactControlBase : Control
    {
    }
}
