using System.Threading;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Client.Interface.Search
{
    public interface ISearchManager
    {
        void Register(ISearchProvider searchProvider);

        /// <summary>
        /// Cancelling the source stops the search; the caller starts a new one on each keystroke.
        /// </summary>
        Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationTokenSource cancellationTokenSource);
    }
}
