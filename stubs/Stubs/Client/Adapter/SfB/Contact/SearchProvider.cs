// Stand-in for the Skype for Business client's contact search (Solsaren.Jalvatra.Client.Adapter.SfB.Contact
// .SearchProvider): it looks through the organisation's address book (stubs/Stubs/SkypeForBusiness/AddressBook) in
// the fields its settings name and in the contacts' phone numbers, and gives each contact found as the contact
// manager it was handed gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Adapter.SfB.Enums;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;
using Stubs.SkypeForBusiness;

namespace Solsaren.Jalvatra.Client.Adapter.SfB.Contact
{
    public class SearchProvider : ISearchProvider
    {
        private static readonly char[] _wordSeparators = { ' ', '.', ',', '@', ':', '-', '_', ';', '(', ')', '/' };

        private static readonly Dictionary<ContactSearchFields, ContactPropertyType> _fieldProperties = new()
        {
            [ContactSearchFields.DisplayName] = ContactPropertyType.DisplayName,
            [ContactSearchFields.FirstName] = ContactPropertyType.FirstName,
            [ContactSearchFields.LastName] = ContactPropertyType.LastName,
            [ContactSearchFields.Email] = ContactPropertyType.Email,
            [ContactSearchFields.Title] = ContactPropertyType.Title,
            [ContactSearchFields.Department] = ContactPropertyType.Department,
            [ContactSearchFields.Company] = ContactPropertyType.Company,
            [ContactSearchFields.Office] = ContactPropertyType.Office
        };

        private readonly IContactManager _contactManager;
        private readonly SearchSettings _searchSettings;

        public SearchProvider(IContactManager contactManager, SearchSettings searchSettings)
        {
            _contactManager = contactManager ?? throw new ArgumentNullException(nameof(contactManager));
            _searchSettings = searchSettings ?? throw new ArgumentNullException(nameof(searchSettings));
        }

        /// <summary>
        /// A contact matches when each word of the query begins a word of one of the searched fields,
        /// ignoring case: "ada lov" finds "Ada Lovelace"; a query that is a phone number finds the
        /// contacts one of whose phone numbers holds its digits, leading zeros left out: "020 555 0101"
        /// finds "tel:+31205550101". An empty query finds nobody. Contacts come in the order of their
        /// display names.
        /// </summary>
        public async Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationToken token)
        {
            var queryWords = Words(searchProperties?.Query);
            var found = new List<IContact>();
            if (queryWords.Count == 0)
            {
                return new SearchResult(found);
            }

            var number = Number(searchProperties.Query);
            var matches = AddressBook.Contacts()
                .Where(c => Matches(c, queryWords) || (number != null && HasNumber(c, number)))
                .OrderBy(c => c.DisplayName ?? c.SipUri.FriendlyUri, StringComparer.CurrentCultureIgnoreCase);

            foreach (var match in matches)
            {
                token.ThrowIfCancellationRequested();
                if (searchProperties.MaxResults > 0 && found.Count >= searchProperties.MaxResults)
                {
                    break;
                }

                found.Add(await _contactManager.GetContactBySipUriAsync(match.SipUri));
            }

            return new SearchResult(found);
        }

        private bool Matches(SfbContact contact, IReadOnlyList<string> queryWords)
        {
            var fieldWords = Fields(contact).SelectMany(Words).ToList();
            return queryWords.All(q => fieldWords.Any(f => f.StartsWith(q, StringComparison.CurrentCultureIgnoreCase)));
        }

        private static bool HasNumber(SfbContact contact, string number)
        {
            var endpoints = contact.GetContactPropertyAsync(ContactPropertyType.Endpoints).Result as IEnumerable<IEndpoint> ?? Enumerable.Empty<IEndpoint>();
            return endpoints.Any(e => e.Sip?.PhoneUri.Contains(number, StringComparison.Ordinal) == true);
        }

        /// <summary>
        /// The digits of a query that is a phone number (digits, with an optional leading "+" and
        /// separators), without leading zeros; null for any other query.
        /// </summary>
        private static string Number(string query)
        {
            var text = string.Concat(query.Where(c => !char.IsWhiteSpace(c) && c != '-' && c != '(' && c != ')' && c != '/' && c != '.'));
            text = text.StartsWith('+') ? text.Substring(1) : text;
            if (text.Length == 0 || !text.All(char.IsDigit))
            {
                return null;
            }

            text = text.TrimStart('0');
            return text.Length == 0 ? null : text;
        }

        private IEnumerable<string> Fields(SfbContact contact)
        {
            var fields = _searchSettings.SearchFields;
            if (fields.HasFlag(ContactSearchFields.SipAddress))
            {
                yield return contact.SipUri.FriendlyUri;
            }

            // The contact's properties are held in memory, so the read completes at once.
            var values = contact.GetContactPropertyAsync(_fieldProperties.Where(p => fields.HasFlag(p.Key)).Select(p => p.Value)).Result;
            foreach (var value in values.Values)
            {
                yield return value as string;
            }
        }

        private static IReadOnlyList<string> Words(string text)
        {
            return string.IsNullOrWhiteSpace(text) ?
                Array.Empty<string>() :
                text.Split(_wordSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
