namespace Solsaren.Jalvatra.Client.Interface.Search
{
    /// <summary>
    /// A source the search manager asks for contacts, registered with ISearchManager.Register.
    /// </summary>
    public interface ISearchProvider
    {
    }
}
