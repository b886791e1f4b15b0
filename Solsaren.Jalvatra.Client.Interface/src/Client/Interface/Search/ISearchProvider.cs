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
        /// The contacts of this source that match the query, at most MaxResults of them when that is
        /// set; cancelling the source stops the search.
        /// </summary>
        Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationTokenSource cancellationTokenSource);
    }
}
