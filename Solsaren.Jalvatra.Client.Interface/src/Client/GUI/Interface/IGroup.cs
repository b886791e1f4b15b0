namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// A contact group as the views bind it.
    /// </summary>
    public interface IGroup
    {
    }
}
