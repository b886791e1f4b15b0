/*
 * Tests ConfigurationService with SnapperMigration on a config.xml in a temporary folder. Each
 * test initialises a service with the file path and a migration, then loads and saves, and checks
 * what was written by reading the file or by loading it in a fresh service. The tests cover the
 * defaults of a first start, the migration of an old file and that it is not migrated twice, a
 * corrupt file overwritten by the defaults, a commit that keeps a backup and raises the module's
 * commit event, and groups added, changed and removed in the contact centre module.
 */
using System;
using System.IO;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Xunit;

namespace Snapper.Tests.Configuration
{
    /// <summary>
    /// The configuration file as App uses it at start and every commit afterwards.
    /// </summary>
    public class ConfigurationServiceTests : IDisposable
    {
        /// <summary>
        /// Each test instance has its own TempFolder, disposed in Dispose.
        /// </summary>
        private readonly TempFolder _folder = new();
        private readonly string _configFile;

        public ConfigurationServiceTests()
        {
            // The file sits two folders below the temporary folder, so its directory exists only
            // after CreateConfigDirectory or Directory.CreateDirectory.
            _configFile = Path.Combine(_folder.Path, "Talririx", "Snapper", "config.xml");
        }

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void FirstStart_WritesDefaults_ThatTheNextStartLoadsUnchanged()
        {
            var first = new ConfigurationService();
            first.Initialize(_configFile, new SnapperMigration());
            // Before CreateConfigDirectory the file's directory is missing, as on a first start.
            Assert.False(first.ConfigDirectoryExists());
            first.CreateConfigDirectory();
            // With nothing loaded, the save writes the defaults.
            first.SaveConfiguration();
            var written = File.ReadAllText(_configFile);

            var second = new ConfigurationService();
            var migration = new SnapperMigration();
            second.Initialize(_configFile, migration);
            Assert.True(second.ConfigDirectoryExists());
            second.LoadConfiguration();
            // Loading the defaults and saving them again must give the same text, with no
            // migration, since the file is already current.
            second.SaveConfiguration();

            Assert.False(migration.IsMigrated);
            Assert.Equal(written, File.ReadAllText(_configFile));
            // What App reads right after loading.
            Assert.True(Enum.TryParse(second.GerneralModule.Value("ClientType").Value, out ClientType clientType));
            Assert.Equal(ClientType.UCAAS, clientType);
            Assert.False(bool.Parse(second.GerneralModule.Value("DisableTeamsAuthenticationCache").Value));
            Assert.Null(second.PreferedModule.Value("SelectedUcc").Value);
        }

        [Fact]
        public void OldFile_IsMigratedToTheCurrentKeysAndSaved_AndNotMigratedAgain()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_configFile));
            File.WriteAllText(_configFile, """
                <?xml version="1.0" encoding="utf-8"?>
                <Configuration>
                  <Module Name="General" Version="6.0.0.0">
                    <Value Name="Language" Value="English" />
                    <Value Name="SlaFormula" Value="AcceptedCallsToday/(AcceptedCallsToday+NotAcceptedCallsToday)" />
                  </Module>
                  <Module Name="UccModule" Version="6.0.0.0">
                    <Group Name="5f0c2d1e">
                      <Value Name="Name" Value="Centre" />
                      <Value Name="DashboardHub" Value="https://ucc.example/DashboardService/hub" />
                    </Group>
                  </Module>
                  <Module Name="ScreenRecording" Version="6.0.0.0">
                    <Value Name="EnableIncomingRecording" Value="True" />
                  </Module>
                </Configuration>
                """);

            var service = new ConfigurationService();
            var migration = new SnapperMigration();
            service.Initialize(_configFile, migration);
            service.LoadConfiguration();
            // The migration runs while loading; the save below writes its result.
            Assert.True(migration.IsMigrated);
            service.SaveConfiguration();

            var reloaded = new ConfigurationService();
            var secondMigration = new SnapperMigration();
            reloaded.Initialize(_configFile, secondMigration);
            reloaded.LoadConfiguration();
            // The saved file is current, so loading it again runs no migration.
            Assert.False(secondMigration.IsMigrated);

            var general = reloaded.GerneralModule;
            // The migration brings the module to version 8.3.0.0.
            Assert.Equal(new Version(8, 3, 0, 0), general.Version);
            Assert.Equal("English", general.Value("Language").Value);
            // The formula's terms are renamed: AcceptedCallsToday becomes Accepted and
            // NotAcceptedCallsToday becomes Missed.
            Assert.Equal("Accepted/(Accepted+Missed)", general.Value("SlaFormula").Value);
            // Keys missing from the old file are added with False.
            foreach (var key in new[] { "EnableAutomaticUccAnswer", "AttachedToRightSide", "ShowWrapupMenuButton", "AgentOwnSkillFilter",
                         "EnableDesktopNotifications", "StaysOpen", "SkipConfirmClickToDial", "DisableTeamsAuthenticationCache",
                         "EnableAdvancedStatistics", "FeatureToggleAccessControl", "EnableRecordingControl" })
            {
                Assert.Equal(bool.FalseString, general.Value(key).Value);
            }

            Assert.Equal("0", general.Value("AutomaticAnswerInterval").Value);
            Assert.Equal(string.Empty, general.Value("TeamsClientId").Value);
            Assert.Equal(string.Empty, general.Value("DialCountryCode").Value);
            // A key the migration removes gives null from Value.
            Assert.Null(general.Value("EnableAudioRecordingControl"));
            // Exactly one item with this name, so the migration does not add it twice.
            Assert.Single(general.ConfigurableItems, item => item.Name == "DisableRestoreActiveWindow");
            // The names the steps write are the ones their readers act on.
            Assert.Equal(ClientType.UCAAS, Enum.Parse<ClientType>(general.Value("ClientType").Value));
            Assert.Equal(SnapperLayoutType.Toolbar, Enum.Parse<SnapperLayoutType>(general.Value("SnapperLayout").Value));
            Assert.Equal(TeamsIdentityProperty.UserPrincipalName, Enum.Parse<TeamsIdentityProperty>(general.Value("TeamsIdentityProperty").Value));
            Assert.Equal(LastPresenceChangeTimerOption.Off, Enum.Parse<LastPresenceChangeTimerOption>(general.Value("ShowAgentLastPresenceChangeTimer").Value));

            var centre = reloaded.UccConfigModule.Group("5f0c2d1e");
            // Derived from the group's DashboardHub: its final hub segment gives way to
            // CallPropertyService/CallPropertyManager.svc.
            Assert.Equal("https://ucc.example/DashboardService/CallPropertyService/CallPropertyManager.svc", centre.Value("CallPropertyService").Value);
            Assert.Equal(bool.FalseString, centre.Value("IsUpdateAgentPresence").Value);
            Assert.Equal(string.Empty, centre.Value("DashboardHub_Password").Value);

            var screenRecording = reloaded.ScreenRecordingModule;
            // A value the old file already held keeps it.
            Assert.Equal(bool.TrueString, screenRecording.Value("EnableIncomingRecording").Value);
            Assert.Equal(bool.FalseString, screenRecording.Value("EnableCallPropertyService").Value);
            Assert.Null(screenRecording.Value("ShowIncomingRecordingButton"));
            Assert.NotNull(reloaded.PreferedModule.Value("SelectedUcc"));
        }

        [Fact]
        public void CorruptFile_FailsToLoad_AndTheSaveWritesTheDefaultsOverIt()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_configFile));
            File.WriteAllText(_configFile, "<Configuration><Module Name=\"General\">");

            var service = new ConfigurationService();
            service.Initialize(_configFile, new SnapperMigration());
            // A truncated file makes LoadConfiguration throw.
            Assert.ThrowsAny<Exception>(() => service.LoadConfiguration());
            // The save after the failed load writes the defaults over the corrupt file, with the
            // Classic layout and no contact centre groups.
            service.SaveConfiguration();

            var reloaded = new ConfigurationService();
            reloaded.Initialize(_configFile, new SnapperMigration());
            reloaded.LoadConfiguration();
            Assert.Equal(SnapperLayoutType.Classic.ToString(), reloaded.GerneralModule.Value("SnapperLayout").Value);
            Assert.Empty(reloaded.UccConfigModule.ConfigurableItems);
        }

        [Fact]
        public void CommitOfAChangedGeneralValue_SavesTheFile_AndKeepsThePreviousAsBackup()
        {
            var service = new ConfigurationService();
            service.Initialize(_configFile, new SnapperMigration());
            service.CreateConfigDirectory();
            // Saving first gives the commit below a previous file to keep as a backup.
            service.SaveConfiguration();
            var before = File.ReadAllText(_configFile);
            var layoutUpdates = 0;
            // App's own listener for the layout.
            service.GerneralModule.CommitUpdateEvent += (_, args) =>
                layoutUpdates += args.CommitUpdates.Count(u => u.UpdateType == UpdateType.Update && u.ConfigurableItem.Name == "SnapperLayout");

            service.GerneralModule.Value("SnapperLayout").Value = SnapperLayoutType.Modern.ToString();
            // One changed value and one commit give exactly one update to the listener.
            service.GerneralModule.Commit();

            Assert.Equal(1, layoutUpdates);
            // config_backup.xml, next to config.xml, holds the file as it was before the commit.
            Assert.Equal(before, File.ReadAllText(Path.Combine(Path.GetDirectoryName(_configFile), "config_backup.xml")));
            var reloaded = new ConfigurationService();
            reloaded.Initialize(_configFile, new SnapperMigration());
            reloaded.LoadConfiguration();
            Assert.Equal(SnapperLayoutType.Tray, Enum.Parse<SnapperLayoutType>(reloaded.GerneralModule.Value("SnapperLayout").Value));
        }

        [Fact]
        public void ContactCentreGroups_AddedChangedAndRemovedThroughTheModule_AreSaved()
        {
            var service = new ConfigurationService();
            service.Initialize(_configFile, new SnapperMigration());
            service.CreateConfigDirectory();
            // The file is saved and loaded first, so the module's items come from the file.
            service.SaveConfiguration();
            service.LoadConfiguration();
            var uccModule = service.UccConfigModule;

            // A group under its id with a Name value; adding it and committing the module saves
            // it.
            var centre = new ConfigurableGroup("5f0c2d1e", null);
            centre.AddItem(new ConfigurableValue("Name", null, false, null) { Value = "Centre" });
            uccModule.AddItem(centre);
            uccModule.Commit();
            Assert.Equal("Centre", Reload().UccConfigModule.Group("5f0c2d1e").Value("Name").Value);

            // A value change inside a group, committed through the module, is a Modify for it.
            centre.Value("Name").Value = "Renamed";
            uccModule.Commit();
            Assert.Equal("Renamed", Reload().UccConfigModule.Group("5f0c2d1e").Value("Name").Value);

            // Removing the group and committing leaves the module with no items in the saved file.
            uccModule.RemoveItem(centre);
            uccModule.Commit();
            Assert.Empty(Reload().UccConfigModule.ConfigurableItems);
        }

        /// <summary>
        /// A fresh service with its own migration, loading what is on disk, so the asserts see the
        /// saved file rather than the objects in memory.
        /// </summary>
        private ConfigurationService Reload()
        {
            var service = new ConfigurationService();
            service.Initialize(_configFile, new SnapperMigration());
            service.LoadConfiguration();
            return service;
        }
    }
}
