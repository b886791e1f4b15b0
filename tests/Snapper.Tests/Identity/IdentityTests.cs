/*
 * Checks which address and display name SnapperIdentityService reports for the agent, depending on
 * the client type and the TeamsIdentityProperty setting. Each test builds a Core and the identity
 * service over it, then sets the Core up the way App does. For Skype for Business that is a
 * signed-in Client; for Teams, SignInToTeams runs the adapter through init, connect and start. The
 * service reads the Core live, so its answers change once Setup has run. The configuration is
 * initialised into a per-instance temporary folder, and the setting is changed in memory before
 * each test.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Snapper.Tests.Configuration;
using Solsaren.Jalvatra.Client.Adapter.SfB;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Service;
using Stubs.SkypeForBusiness;
using Xunit;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Identity
{
    /// <summary>
    /// The agent's identity as the services take it from SnapperIdentityService, over the client
    /// App starts for the configured client type.
    /// </summary>
    public class IdentityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and
        /// configuration.
        /// </summary>
        private readonly TempFolder _folder = new();
        private readonly ConfigurationService _configuration = new();

        public IdentityTests()
        {
            // After Initialize, the tests expect the general module to hold a
            // TeamsIdentityProperty item that they can overwrite or remove.
            _configuration.Initialize(Path.Combine(_folder.Path, "config.xml"), new SnapperMigration());
        }

        /// <summary>
        /// Deleting the folder removes the config.xml that Initialize used.
        /// </summary>
        public void Dispose() => _folder.Dispose();

        [Fact]
        public async Task SkypeForBusiness_TheAgentIsTheSignedInUser_WhateverTheTeamsSetting()
        {
            // Set to Email on purpose: under Skype for Business the agent must still be the
            // signed-in SIP user.
            _configuration.GerneralModule.Value("TeamsIdentityProperty").Value = TeamsIdentityProperty.Email.ToString();
            var core = new ProgramCore();
            var identity = new SnapperIdentityService(core, ClientType.UCAAS, _configuration);

            // Before App has set up the Core with the client's user, nobody is logged on.
            Assert.False(identity.IsLoggedOn);
            Assert.Equal(string.Empty, identity.AgentSipUri);
            Assert.Equal(string.Empty, identity.AgentDisplayName);

            // The client must finish InitAsync before its Self, ContactManager and
            // ConversationManager are handed to Core.Setup.
            var client = new Client(new IdentityModel(Guid.NewGuid(), new SfbAuthenticationProvider()));
            await client.InitAsync();
            core.Setup(client.Self, client.ContactManager, client.ConversationManager);

            Assert.True(identity.IsLoggedOn);
            Assert.StartsWith("sip:", identity.AgentSipUri);
            Assert.Equal(client.Self.Me.SipUri.Uri, identity.AgentSipUri);

            // The name is read from the client each time, so a changed name shows at once.
            AddressBook.Update(identity.AgentSipUri, ContactPropertyType.DisplayName, "Ada Lovelace");
            Assert.Equal("Ada Lovelace", identity.AgentDisplayName);
        }

        /// <summary>
        /// TeamsUser takes the user principal name, the email, the SIP address and the display
        /// name. The principal name and the email come back lower-cased with a sip: prefix, while
        /// the SIP address is kept exactly as given, capitals included.
        /// </summary>
        [Theory]
        [InlineData("UserPrincipalName", "sip:ada.lovelace@contoso.example")]
        [InlineData("Email", "sip:ada@mail.contoso.example")]
        [InlineData("SipUri", "sip:Ada.L@sip.contoso.example")]
        // A missing setting and one that names no property both fall back to the SIP address.
        [InlineData(null, "sip:Ada.L@sip.contoso.example")]
        [InlineData("Phone", "sip:Ada.L@sip.contoso.example")]
        public async Task Teams_TheAgentIsTheAddressTheSettingNames(string teamsIdentityProperty, string agentSipUri)
        {
            SetTeamsIdentityProperty(teamsIdentityProperty);
            var core = new ProgramCore();
            var identity = new SnapperIdentityService(core, ClientType.Teams, _configuration);

            // Each address differs from the others in case and domain, so the expected value shows
            // which one was chosen.
            await SignInToTeams(core, new TeamsUser("Ada.Lovelace@Contoso.example", "Ada@Mail.Contoso.example", "sip:Ada.L@sip.contoso.example", "Ada Lovelace"));

            Assert.True(identity.IsLoggedOn);
            Assert.Equal(agentSipUri, identity.AgentSipUri);
            Assert.Equal("Ada Lovelace", identity.AgentDisplayName);
        }

        [Theory]
        [InlineData("UserPrincipalName")]
        [InlineData("Email")]
        [InlineData("SipUri")]
        public async Task Teams_AnAccountWithoutTheNamedAddress_IsNotLoggedOn(string teamsIdentityProperty)
        {
            SetTeamsIdentityProperty(teamsIdentityProperty);
            var core = new ProgramCore();
            var identity = new SnapperIdentityService(core, ClientType.Teams, _configuration);

            // Only the property the setting names is left out: the principal name as an empty
            // string, the email or the SIP address as null. So both an empty and a null value
            // count as missing.
            await SignInToTeams(core, new TeamsUser(
                teamsIdentityProperty == "UserPrincipalName" ? string.Empty : "ada.lovelace@contoso.example",
                teamsIdentityProperty == "Email" ? null : "ada@contoso.example",
                teamsIdentityProperty == "SipUri" ? null : "sip:ada@contoso.example",
                "Ada Lovelace"));

            // With the named address missing, the service reports nobody, and the display name is
            // empty too, even though the account has one.
            Assert.False(identity.IsLoggedOn);
            Assert.Equal(string.Empty, identity.AgentSipUri);
            Assert.Equal(string.Empty, identity.AgentDisplayName);
        }

        /// <summary>
        /// null removes the item altogether instead of storing a null value, which covers a
        /// configuration without the setting.
        /// </summary>
        private void SetTeamsIdentityProperty(string teamsIdentityProperty)
        {
            var general = _configuration.GerneralModule;
            if (teamsIdentityProperty == null)
            {
                general.RemoveItem(general.Value("TeamsIdentityProperty"));
            }
            else
            {
                general.Value("TeamsIdentityProperty").Value = teamsIdentityProperty;
            }
        }

        /// <summary>
        /// App's Teams start: the adapter over a Teams sign-in with the client id, connected, started,
        /// and the Core set up with its user only.
        /// </summary>
        private static async Task SignInToTeams(ProgramCore core, TeamsUser account)
        {
            // The sign-in runs in a fixed order: build the provider with the account, then the
            // identity with a client id, then init, connect and start the adapter. Start must
            // report true before the Core is set up with the adapter's Self alone.
            var provider = new TeamsAuthenticationProvider(false) { Account = account };
            var teamsIdentity = new IdentityModel(Guid.NewGuid(), provider, IdentityType.Teams) { ClientId = Guid.NewGuid().ToString() };
            var adapter = new TeamsAdapter(teamsIdentity);
            await adapter.InitAsync();
            await adapter.ConnectAsync();
            Assert.True(await adapter.StartAsync());
            core.Setup(adapter.Self);
        }
    }
}
