// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the settings of its contact
// search (Contact.SearchProvider).
using Solsaren.Jalvatra.Client.Adapter.SfB.Enums;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    public class SearchSettings
    {
        /// <summary>
        /// The contact fields a search looks in.
        /// </summary>
        public ContactSearchFields SearchFields { get; set; }
    }
}
