// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the contacts one search found.
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;

namespace Solsaren.Jalvatra.Client.Adapter.SfB.Contact
{
    internal sealed class SearchResult : ISearchResult
    {
        internal SearchResult(IReadOnlyList<IContact> contacts)
        {
            Contacts = contacts;
        }

        public IEnumerable<IContact> Contacts { get; }
    }
}
