/*
 * Holds the contacts of one search; the sequence handed in is kept as is, not copied, so
 * SearchManager's list is what callers see.
 */
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;

namespace Solsaren.Jalvatra.Client.Core.Search
{
    internal class SearchResult : ISearchResult
    {
        public SearchResult(IEnumerable<IContact> contacts)
        {
            Contacts = contacts;
        }

        public IEnumerable<IContact> Contacts { get; }
    }
}
