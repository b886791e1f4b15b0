using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.SDK
{
    /// <summary>
    /// A view a plug-in adds to the main window.
    /// </summary>
    public class PluginUserControl : UserControl
    {
    }
}
