/*
 * Checks the Core's search manager against stub providers that record when they are asked and
 * return fixed contacts, whatever the search text, result limit or token. Providers are asked in
 * registration order and their contacts are joined until MaxResults is reached. A cancel fired
 * while one provider searches keeps the later providers from being asked. SearchAsync takes a
 * CancellationTokenSource rather than a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;
using Solsaren.Jalvatra.Generic;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Core
{
    /// <summary>
    /// The numpad searches through the Core's search manager, which asks the providers App
    /// registered.
    /// </summary>
    public class SearchManagerTests
    {
        /// <summary>
        /// Each test instance gets its own Core, so providers registered by one test do not reach
        /// another.
        /// </summary>
        private readonly ISearchManager _searchManager = new ProgramCore().SearchManager;
        /// <summary>
        /// Holds provider names in the order the providers were asked.
        /// </summary>
        private readonly List<string> _asked = new List<string>();

        [Fact]
        public async Task The_providers_are_asked_in_turn_up_to_the_most_results()
        {
            _searchManager.Register(new Provider("first", _asked, "sip:a1", "sip:a2"));
            _searchManager.Register(new Provider("second", _asked, "sip:b1", "sip:b2"));

            // Two providers of two contacts each: with MaxResults 3 the first gives a1 and a2 and
            // the second only b1; without the limit all 4 come back.
            var some = await _searchManager.SearchAsync(new SearchProperties("a") { MaxResults = 3 }, new CancellationTokenSource());
            var all = await _searchManager.SearchAsync(new SearchProperties("a"), new CancellationTokenSource());

            Assert.Equal(new[] { "sip:a1", "sip:a2", "sip:b1" }, some.Contacts.Select(c => c.SipUri.Uri));
            Assert.Equal(4, all.Contacts.Count());
        }

        [Fact]
        public async Task A_search_cancelled_by_a_newer_keystroke_asks_no_further_provider()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // The first provider cancels the source during its own search, so the second, next in
            // turn, is never asked.
            _searchManager.Register(new Provider("first", _asked, "sip:a1") { OnSearch = cancellationTokenSource.Cancel });
            _searchManager.Register(new Provider("second", _asked, "sip:b1"));

            await _searchManager.SearchAsync(new SearchProperties("a"), cancellationTokenSource);

            Assert.Equal(new[] { "first" }, _asked);
        }

        private sealed class Provider : ISearchProvider
        {
            private readonly string _name;
            private readonly List<string> _asked;
            private readonly string[] _sipUris;

            public Provider(string name, List<string> asked, params string[] sipUris)
            {
                _name = name;
                _asked = asked;
                _sipUris = sipUris;
            }

            public Action OnSearch { get; set; }

            public Task<ISearchResult> SearchAsync(SearchProperties searchProperties, CancellationToken cancellationToken)
            {
                // The name is recorded before OnSearch runs, so a provider that cancels is still
                // logged as asked.
                _asked.Add(_name);
                OnSearch?.Invoke();
                // Every contact is returned whatever the properties or the token say, so the limit
                // and the cancel the tests see come from the search manager.
                return Task.FromResult<ISearchResult>(new Result(_sipUris.Select(s => (IContact)new Contact(s)).ToList()));
            }
        }

        private sealed class Result : ISearchResult
        {
            public Result(IEnumerable<IContact> contacts)
            {
                Contacts = contacts;
            }

            public IEnumerable<IContact> Contacts { get; }
        }

        /// <summary>
        /// Only SipUri is implemented; the other members throw, so a search that read them would
        /// fail the test.
        /// </summary>
        private sealed class Contact : IContact
        {
            public Contact(string sipUri)
            {
                SipUri = new SipUri(sipUri);
            }

            public SipUri SipUri { get; }
            public event EventHandler<ContactPropertiesChangedEvengArgs> ContactInformationChanged;
            public string DisplayName => throw new NotImplementedException();
            public string UserPrincipalName => throw new NotImplementedException();
            public string Mail => throw new NotImplementedException();
            public IEnumerable<IGroup> CustomGroups => throw new NotImplementedException();
            public Task<object> GetContactPropertyAsync(ContactPropertyType property) => throw new NotImplementedException();
            public Task<IDictionary<ContactPropertyType, object>> GetContactPropertyAsync(IEnumerable<ContactPropertyType> properties) => throw new NotImplementedException();
            public Task<Tuple<IContactCollection, IContactCollection, IContactCollection>> GetOrganizationInformationAsync() => throw new NotImplementedException();
        }
    }
}
