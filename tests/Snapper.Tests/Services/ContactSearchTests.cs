/*
 * Checks the search behind the numpad. A Skype for Business Client is signed in and a Core set up
 * over it. A SearchProvider for every search field is registered with the Core's search manager,
 * and contacts are seeded in the AddressBook. The local Search helper runs a query and returns the
 * found SIP addresses in result order, so name matching, number matching and empty results can
 * each be asserted.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Adapter.SfB.Contact;
using Solsaren.Jalvatra.Client.Adapter.SfB.Enums;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Client.Interface.Search;
using Stubs.SkypeForBusiness;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Services
{
    /// <summary>
    /// Below the numpad's view model: the Core's search manager with the Skype for Business
    /// client's search registered as App registers it.
    /// </summary>
    public class ContactSearchTests
    {
        [Fact]
        public async Task The_numpad_search_finds_contacts_by_name_and_by_number_and_nobody_for_a_query_that_matches_none()
        {
            var client = new Client(new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider()));
            await client.InitAsync();
            var core = new ProgramCore();
            core.Setup(client.Self, client.ContactManager, client.ConversationManager);
            // The complement of ContactSearchFields.None sets every flag bit that None lacks, so
            // the provider searches all fields.
            core.SearchManager.Register(new SearchProvider(core.ContactManager, new SearchSettings { SearchFields = ~ContactSearchFields.None }));
            AddressBook.Add("sip:grace.hopper@navy.example", "Grace Hopper");
            AddressBook.AddPhone("sip:grace.hopper@navy.example", EndPointType.Work, "+1 202 555 0147");
            AddressBook.Add("sip:grace.kelly@monaco.example", "Grace Kelly");

            // A fresh CancellationTokenSource per query, with at most 10 results.
            async Task<string[]> Search(string query) =>
                (await core.SearchManager.SearchAsync(new SearchProperties(query) { MaxResults = 10 }, new CancellationTokenSource())).Contacts.Select(c => c.SipUri.Uri).ToArray();

            // Both contacts match the shared first name, in the order the search returns them.
            Assert.Equal(new[] { "sip:grace.hopper@navy.example", "sip:grace.kelly@monaco.example" }, await Search("grace"));
            // The second word narrows the match to the one surname it starts.
            Assert.Equal(new[] { "sip:grace.hopper@navy.example" }, await Search("grace hop"));
            // The number is matched whatever its formatting: dashes, or no separators with the
            // country code, both find "+1 202 555 0147".
            Assert.Equal(new[] { "sip:grace.hopper@navy.example" }, await Search("202-555-0147"));
            Assert.Equal(new[] { "sip:grace.hopper@navy.example" }, await Search("+12025550147"));
            Assert.Empty(await Search("Grace Jones"));
            // A number differing in its last digit matches nobody, so number matching is not by
            // prefix or near match.
            Assert.Empty(await Search("202 555 0148"));
        }
    }
}
