/*
 * Builds a Skype for Business client from the stubs, sets up a Core over its Self, ContactManager
 * and ConversationManager, and wraps Core's contact manager in the GUI contact manager. The tests
 * then add or update entries in the stub AddressBook and check the contacts this manager resolves.
 * They cover name, status and endpoints, presence followed only between InitAsync and UninitAsync,
 * an address nobody has, and a call's agent after a rename.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Models;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ViewModel;
using Stubs.SkypeForBusiness;
using Xunit;
using GuiContactManager = Solsaren.Jalvatra.Client.GUI.Core.ContactManager;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Models
{
    /// <summary>
    /// The views take their contacts from the GUI contact manager App makes
    /// over the Core's Skype for Business contacts.
    /// </summary>
    public class ContactManagerTests
    {
        private readonly GuiContactManager _contacts;

        /// <summary>
        /// xUnit runs this constructor once per test, so every test gets its own client, Core and
        /// GUI contact manager.
        /// </summary>
        public ContactManagerTests()
        {
            var client = new Client(new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider()));
            // The client is initialised synchronously before Core.Setup takes its Self,
            // ContactManager and ConversationManager.
            client.InitAsync().GetAwaiter().GetResult();
            var core = new ProgramCore();
            core.Setup(client.Self, client.ContactManager, client.ConversationManager);
            _contacts = new GuiContactManager(core.ContactManager, false);
        }

        [Fact]
        public async Task A_contact_comes_with_its_name_status_and_endpoints_and_follows_its_presence_once_initialised()
        {
            // Availability 3500 is read back below as Status.Available, and later 6500 as
            // Status.Busy.
            AddressBook.Add("sip:ada.king@lovelace.example", "Ada King", new Dictionary<ContactPropertyType, object> { [ContactPropertyType.Availability] = 3500 });
            AddressBook.AddPhone("sip:ada.king@lovelace.example", EndPointType.Mobile, "+44 7700 900123");

            var contact = (ContactBase)await _contacts.GetContactBySipUriAsync(new SipUri("sip:ada.king@lovelace.example"));

            Assert.Equal(("Ada King", "Ada", "King", Status.Available), (contact.DisplayName, contact.CalculatedFirstName, contact.CalculatedLastName, contact.Status));
            // The SIP address itself comes first as the Skype for Business endpoint. The added
            // mobile number follows as a tel URI without spaces, so "+44 7700 900123" becomes
            // "tel:+447700900123".
            Assert.Equal(new[] { (EndPointType.SkypeForBusiness, "sip:ada.king@lovelace.example"), (EndPointType.Mobile, "tel:+447700900123") },
                contact.EndPointList.Select(e => (e.Type, e.Sip.Uri)));

            var changed = new List<string>();
            contact.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // The handler is attached before InitAsync so the Status notification raised by the
            // next update is caught.
            await contact.InitAsync();
            AddressBook.Update("sip:ada.king@lovelace.example", ContactPropertyType.Availability, 6500);
            Assert.Equal(Status.Busy, contact.Status);
            Assert.Contains(nameof(ContactBase.Status), changed);

            await contact.UninitAsync();
            // After UninitAsync this update to 15500 no longer reaches the contact, so Status
            // stays Busy.
            AddressBook.Update("sip:ada.king@lovelace.example", ContactPropertyType.Availability, 15500);
            Assert.Equal(Status.Busy, contact.Status);
        }

        [Fact]
        public async Task An_address_nobody_in_the_address_book_has_is_a_contact_named_by_it_and_offline()
        {
            // A tel address absent from the address book still yields a contact, named by the
            // number without its scheme, Offline and with no endpoints.
            var contact = await _contacts.GetContactBySipUriAsync(new SipUri("tel:+4930123456"));

            Assert.Equal(("+4930123456", Status.Offline), (contact.DisplayName, contact.Status));
            Assert.Empty(contact.EndPointList);
        }

        /// <summary>
        /// The call statistics show a call's agent as the contact this manager gives, initialised;
        /// the agent's status keeps following it after a rename.
        /// </summary>
        [Fact]
        public async Task A_calls_agent_follows_the_agents_status_after_the_agent_is_renamed()
        {
            AddressBook.Add("sip:mary.jackson@langley.example", "Mary Winston", new Dictionary<ContactPropertyType, object> { [ContactPropertyType.Availability] = 3500 });
            var call = new CallInfoViewModel { Agent = await _contacts.GetContactBySipUriAsync(new SipUri("sip:mary.jackson@langley.example")) };
            // The agent is initialised so that CallInfoViewModel's AgentDisplayName and
            // AgentStatus follow the updates that come next.
            await call.Agent.InitAsync(false);

            // The rename comes first, so the availability update that follows checks that status
            // is still followed once the display name has changed.
            AddressBook.Update("sip:mary.jackson@langley.example", ContactPropertyType.DisplayName, "Mary Jackson");
            AddressBook.Update("sip:mary.jackson@langley.example", ContactPropertyType.Availability, 6500);

            Assert.Equal(("Mary Jackson", Status.Busy), (call.AgentDisplayName, call.AgentStatus));
        }
    }
}
