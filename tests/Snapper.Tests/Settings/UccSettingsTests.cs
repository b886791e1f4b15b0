/*
 * Each test takes the part of the settings page: it builds a UccSettingsItemViewModel on a fresh
 * group, fills its settings, saves it, then adds the group to the UCC module and commits it. Start
 * initializes a ConfigurationService on a config file in a temporary folder. It creates and saves
 * that file on first use and loads it afterwards, so a second Start reads back what an earlier
 * commit wrote. The tests check four things: hub addresses derived from the host, password masking
 * and encryption, validation messages read through the item's indexer, and the advanced mode that
 * stops the host from rewriting the hubs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.ViewModel;
using Snapper.Tests.Configuration;
using Xunit;

namespace Snapper.Tests.Settings
{
    /// <summary>
    /// A contact centre added in the settings. The settings page (UccSettingsViewModel, WPF)
    /// makes a UccSettingsItemViewModel on a new group of its own, saves it, then adds the group to
    /// the UCC module and commits it; the tests take that page's part.
    /// </summary>
    public class UccSettingsTests : IDisposable
    {
        /// <summary>
        /// The password field shows twenty bullets rather than the password, whether it was typed
        /// or loaded.
        /// </summary>
        private static readonly string Bullets = new string('●', 20);

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and configuration
        /// file, removed again in Dispose.
        /// </summary>
        private readonly TempFolder _folder = new();
        private readonly string _configFile;
        private readonly ConfigurationService _configuration;

        public UccSettingsTests()
        {
            _configFile = Path.Combine(_folder.Path, "Talririx", "Snapper", "config.xml");
            // On this first start no config directory exists yet, so Start creates it and saves an
            // initial file.
            _configuration = Start(_configFile);
        }

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void A_new_ucc_gets_its_hubs_from_the_host_keeps_its_password_encrypted_and_is_saved_to_the_configuration()
        {
            var ucc = NewUcc();
            ucc.SettingInformation["Name"].Value = "Main";
            ucc.IsSecure = true;
            ucc.UccHost = "ucc.contoso.com/AD/";
            ucc.SettingInformation["AttendantHub_Username"].Value = "agent";
            ucc.SettingInformation["AttendantHub_Password"].Value = "s3cret";

            // With IsSecure set the hubs use https, and each is the host, its trailing slash
            // dropped, followed by the hub's own path.
            Assert.Equal("https://ucc.contoso.com/AD/AttendantService", ucc.SettingInformation["AttendantHub"].Value);
            Assert.Equal("https://ucc.contoso.com/AD/DashboardService", ucc.SettingInformation["DashboardHub"].Value);
            Assert.Equal("https://ucc.contoso.com/AD/remotepresence/signalr/hubs", ucc.SettingInformation["RemotePresenceHub"].Value);
            Assert.Equal("https://ucc.contoso.com/AD/CallPropertyService/CallPropertyManager.svc", ucc.SettingInformation["CallPropertyService"].Value);
            // Typing a password masks the field and keeps only the encrypted text in the identity
            // model.
            Assert.Equal(Bullets, ucc.SettingInformation["AttendantHub_Password"].Value);
            Assert.NotEqual("s3cret", ucc.AttendantIdentityModel.Password);
            Assert.Equal("s3cret", Encryption.Decrypt(ucc.AttendantIdentityModel.Password));

            // The group is added to the module only after Save succeeds, as the page does.
            Assert.True(ucc.Save());
            _configuration.UccConfigModule.AddItem(ucc.Config);
            _configuration.UccConfigModule.Commit();

            // The next start reads the group back from the file.
            var stored = Start(_configFile).UccConfigModule.ConfigurableItems.OfType<ConfigurableGroup>().Single(g => g.Name == ucc.Config.Name);
            // A fresh ConfigurationService reads the same file, so these values can only have come
            // from the commit.
            Assert.Equal("Main", stored.Value("Name").Value);
            Assert.Equal("https://ucc.contoso.com/AD/AttendantService", stored.Value("AttendantHub").Value);
            Assert.Equal("agent", stored.Value("AttendantHub_Username").Value);
            Assert.Equal("s3cret", Encryption.Decrypt(stored.Value("AttendantHub_Password").Value));

            // Its page shows the host again, and the stored password masked and not encrypted twice.
            var reloaded = new UccSettingsItemViewModel(stored, null);
            Assert.Equal("Main", reloaded.UccName);
            Assert.True(reloaded.IsSecure);
            // The host is worked out again from the stored hub address, without its trailing
            // slash.
            Assert.Equal("ucc.contoso.com/AD", reloaded.UccHost);
            Assert.Equal(Bullets, reloaded.SettingInformation["AttendantHub_Password"].Value);
            // Decrypting once gives the password back, so loading did not encrypt the stored value
            // again.
            Assert.Equal("s3cret", Encryption.Decrypt(reloaded.AttendantIdentityModel.Password));

            // A password typed and then cancelled leaves the stored one as it was.
            reloaded.SettingInformation["AttendantHub_Password"].Value = "typo";
            // Cancel restores the stored password, dropping what was typed since loading.
            reloaded.Cancel();
            Assert.Equal("s3cret", Encryption.Decrypt(reloaded.AttendantIdentityModel.Password));
        }

        [Fact]
        public void An_empty_name_or_a_malformed_host_is_refused_with_its_message_and_nothing_is_written()
        {
            var unnamed = NewUcc();
            unnamed.UccHost = "ucc.contoso.com";

            Assert.False(unnamed.Save());
            // The indexer returns a field's validation message, and null where the field is valid.
            Assert.Equal("An empty UCC name is not allowed.", unnamed["Name"]);
            Assert.Null(unnamed["UccHost"]);

            var badHost = NewUcc();
            badHost.SettingInformation["Name"].Value = "Main";
            badHost.UccHost = "not a host";

            Assert.False(badHost.Save());
            Assert.Equal("UCC Host is not a valid FQDN or PQDN for example: comp.contoso.com(/AD)", badHost["UccHost"]);
            Assert.Null(badHost["Name"]);

            // A refused Save writes nothing into the item's group.
            Assert.Empty(unnamed.Config.ConfigurableItems);
            Assert.Empty(badHost.Config.ConfigurableItems);
        }

        [Fact]
        public void A_new_ucc_named_as_one_that_exists_shows_that_error_under_its_name_until_renamed()
        {
            // "Add UCC" makes it without a name; named, the page finds one of that name already.
            var ucc = NewUcc();
            ucc.SettingInformation["Name"].Value = "Zurich";
            var changed = new List<string>();
            ucc.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // The page calls this when it finds another centre with the same name.
            ucc.SetUccAlreadyExistsException();

            Assert.Equal("An UCC with the same name already exists", ucc["Name"]);
            // Raising "Item[]" tells bindings to read the indexer again, so the name error appears
            // on screen.
            Assert.Contains("Item[]", changed);

            ucc.SettingInformation["Name"].Value = "Zurich 2";
            ucc.UccHost = "ucc.contoso.com";
            // Renaming clears the name error, and with a valid host Save then succeeds.
            Assert.Null(ucc["Name"]);
            Assert.True(ucc.Save());
        }

        [Fact]
        public void In_advanced_mode_the_host_no_longer_rewrites_the_hubs_and_each_hub_is_checked_instead()
        {
            var ucc = NewUcc();
            ucc.SettingInformation["Name"].Value = "Main";
            ucc.UccHost = "ucc.contoso.com";
            ucc.SettingInformation["IsAdvanced"].Value = true;
            ucc.SettingInformation["AttendantHub"].Value = "http://attendant.contoso.com/AttendantService/";
            // In advanced mode changing the host leaves the hubs as they were.
            ucc.UccHost = "other.contoso.com";

            // The hub typed by hand keeps its scheme but loses its trailing slash.
            Assert.Equal("http://attendant.contoso.com/AttendantService", ucc.SettingInformation["AttendantHub"].Value);
            // This hub still comes from the first host, over http because IsSecure was not set.
            Assert.Equal("http://ucc.contoso.com/DashboardService", ucc.SettingInformation["DashboardHub"].Value);

            ucc.SettingInformation["DashboardHub"].Value = "dashboard";
            // Each hub is validated on its own, so only the malformed one gets a message.
            Assert.False(ucc.Save());
            Assert.Equal("Dashboard service is invalid. sample: http://comp.contoso.com/DashboardService", ucc["DashboardHub"]);
            Assert.Null(ucc["AttendantHub"]);
        }

        /// <summary>
        /// What "Add UCC" makes: an item on a new group named by a GUID.
        /// </summary>
        private static UccSettingsItemViewModel NewUcc()
        {
            // A GUID name keeps each new group distinct, and the first test finds its stored group
            // again by that name.
            return new UccSettingsItemViewModel(new ConfigurableGroup(Guid.NewGuid().ToString(), null), null);
        }

        private static ConfigurationService Start(string configFile)
        {
            var configuration = new ConfigurationService();
            configuration.Initialize(configFile, new SnapperMigration());
            // Later starts load the file that earlier commits wrote, which is how the first test
            // reads back the saved group.
            if (configuration.ConfigDirectoryExists())
            {
                configuration.LoadConfiguration();
            }
            else
            {
                configuration.CreateConfigDirectory();
                configuration.SaveConfiguration();
            }

            return configuration;
        }
    }
}
