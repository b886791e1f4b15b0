/*
 * Asks providers one at a time, awaiting each, over a copy of the list taken under its lock so
 * Register can run during a search; contacts keep provider order, then each provider's own order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;

namespace Solsaren.Jalvatra.Client.Core.Search
{
    /// <summary>
    /// Searches the registered providers in the order they were registered and lists what they
    /// find, at most MaxResults contacts when it is set. A cancelled search asks no further
    /// provider; its caller throws the result away.
    /// </summary>
    internal class SearchManager : ISearchManager
    {
        /// <summary>
        /// Locked on itself; duplicates are not checked, so a provider registered twice is asked
        /// twice.
        /// </summary>
        private readonly List<ISearchProvider> _searchProviders;

        public SearchManager()
        {
            _searchProviders = new List<ISearchProvider>();
        }

        public void Register(ISearchProvider searchProvider)
        {
            lock (_searchProviders)
            {
                _searchProviders.Add(searchProvider);
            }
        }

        public async Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationTokenSource cancellationTokenSource)
        {
            List<ISearchProvider> searchProviders;
            lock (_searchProviders)
            {
                searchProviders = _searchProviders.ToList();
            }

            var contacts = new List<IContact>();
            foreach (var searchProvider in searchProviders)
            {
                // Checked before each provider: cancellation or a full list skips the rest.
                if (cancellationTokenSource.IsCancellationRequested || IsFull(contacts, searchProperties))
                {
                    break;
                }

                var result = await searchProvider.SearchAsync(searchProperties, cancellationTokenSource.Token);
                // A null result or null Contacts counts as no contacts.
                foreach (var contact in result?.Contacts ?? Enumerable.Empty<IContact>())
                {
                    // With MaxResults 10, a first provider giving 7 and a second giving 5, three
                    // of the second's contacts are taken, and a third provider is never asked.
                    if (IsFull(contacts, searchProperties))
                    {
                        break;
                    }

                    contacts.Add(contact);
                }
            }

            return new SearchResult(contacts);
        }

        private static bool IsFull(List<IContact> contacts, SearchProperties searchProperties)
        {
            // Zero or a negative MaxResults means no limit.
            return searchProperties.MaxResults > 0 && contacts.Count >= searchProperties.MaxResults;
        }
    }
}
