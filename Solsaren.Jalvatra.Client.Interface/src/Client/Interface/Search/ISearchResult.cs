/*
 * The contacts a search provider or the search manager returns.
 */
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Search
{
    public interface ISearchResult
    {
        IEnumerable<IContact> Contacts { get; }
    }
}
