namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// An agent as the views bind it.
    /// </summary>
    public interface IAgent
    {
    }
}
