namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// A bindable model that wraps a client object.
    /// </summary>
    public interface IInternal
    {
    }
}
