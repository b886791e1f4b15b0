namespace Solsaren.Jalvatra.Client.GUI.Components.Controls
{
    /// <summary>
    /// Shows a person, such as an agent of the agent list.
    /// </summary>
    public class ContactPerson : ContactControlBase
    {
    }
}
