namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// One hub connection of a contact centre.
    /// </summary>
    public interface IConnectionService
    {
        string Name { get; }

        string Url { get; }
    }
}
