using System.Threading;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Search
{
    /// <summary>
    /// A source the search manager asks for contacts, registered with ISearchManager.Register.
    /// </summary>
    public interface ISearchProvider
    {
        /// <summary>
        /// The contacts matching the query, at most MaxResults of them when it is set.
        /// </summary>
        Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationToken cancellationToken);
    }
}
