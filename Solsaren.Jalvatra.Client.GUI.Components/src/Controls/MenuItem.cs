namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// An entry of the application's menu. The program derives its entries from it, and the menu's
    /// selected entry has this type.
    /// </summary>
    public class MenuItem
    {
    }
}
