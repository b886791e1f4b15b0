/*
 * Runs a ConfigMigrator through Configuration.UpdateConfiguration, which receives the loaded
 * configuration and the migrator. Steps run in ascending Up order on each module whose version is
 * below a step's Up, and that module is then stamped with the Up. A throwing step stops that
 * module's run and leaves its version as it was. Values already in a loaded module survive
 * Snapper's own migrations and the merge with ConfigurationConstructor's configuration.
 */
using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Xunit;
using ConfigurationRoot = Solsaren.Jalvatra.Configuration.Configuration;

namespace Snapper.Tests.Configuration
{
    /// <summary>
    /// The rules the migration of a loaded configuration rests on, through the call
    /// ConfigurationService.LoadConfiguration makes.
    /// </summary>
    public class MigratorRulesTests
    {
        [Fact]
        public void Steps_RunOldestFirst_OnlyOnModulesBelowTheirUp_AndStampThem()
        {
            var ran = new List<string>();
            // Each step logs "module major.minor" when it runs and then returns true; the lambda
            // captures major and minor per call, so each step logs its own Up.
            Migration Step(int major, int minor) => new()
            {
                Up = new Version(major, minor),
                UpFunc = module =>
                {
                    ran.Add($"{module.Name} {major}.{minor}");
                    return true;
                }
            };
            // The steps are listed as 3.0, 1.5, 2.0, so the expected log order shows the migrator
            // sorts them by Up rather than keeping list order.
            var migrator = new ConfigMigrator(new List<Migration> { Step(3, 0), Step(1, 5), Step(2, 0) }, _ => { }, _ => { });
            var loaded = new ConfigurationRoot();
            loaded.AddItem(new ConfigModule("Old", null) { Version = new Version(1, 0, 0, 0) });
            loaded.AddItem(new ConfigModule("Middle", null) { Version = new Version(2, 0, 0, 0) });
            loaded.AddItem(new ConfigModule("Current", null) { Version = new Version(3, 0) });

            new ConfigurationRoot().UpdateConfiguration(loaded, null, true, true, false, migrator);

            Assert.Equal(new[] { "Old 1.5", "Old 2.0", "Old 3.0", "Middle 3.0" }, ran);
            foreach (var module in loaded.Modules())
            {
                Assert.Equal(new Version(3, 0), module.Version);
            }
        }

        [Fact]
        public void FailingStep_LeavesTheModuleAtItsVersion_SoTheNextLoadRetries()
        {
            var ran = new List<string>();
            var errors = new List<string>();
            var steps = new List<Migration>
            {
                new() { Up = new Version(2, 0), UpFunc = module => throw new InvalidOperationException("no DashboardHub") },
                new() { Up = new Version(3, 0), UpFunc = module => { ran.Add(module.Name); return true; } }
            };
            var loaded = new ConfigurationRoot();
            loaded.AddItem(new ConfigModule("UccModule", null) { Version = new Version(1, 0) });

            new ConfigurationRoot().UpdateConfiguration(loaded, null, true, true, false, new ConfigMigrator(steps, _ => { }, errors.Add));

            Assert.Equal(new Version(1, 0), loaded.Module("UccModule").Version);
            Assert.Empty(ran);
            Assert.Single(errors);
        }

        [Fact]
        public void KeysAlreadyPresent_KeepTheirValues_OverGuardedStepsAndDefaults()
        {
            var general = new ConfigModule("General", null) { Version = new Version(8, 1, 5, 0) };
            general.AddItem(new ConfigurableValue("DialCountryCode", null, true, string.Empty) { Value = "+31" });
            general.AddItem(new ConfigurableValue("EnableAudioRecordingControl", null, true, bool.FalseString) { Value = bool.TrueString });
            var loaded = new ConfigurationRoot();
            loaded.AddItem(general);
            var migrator = new ConfigMigrator(new SnapperMigration().Migrations, _ => { }, _ => { });

            ConfigurationConstructor.CreateConfig().UpdateConfiguration(loaded, null, true, true, false, migrator);

            Assert.Equal("+31", general.Value("DialCountryCode").Value);
            // 8.3 renames the key before the defaults, which also hold the new name, are merged in.
            Assert.Equal(bool.TrueString, general.Value("EnableRecordingControl").Value);
            // FeatureToggleAccessControl was absent from the loaded module and is present with
            // False after the update.
            Assert.Equal(bool.FalseString, general.Value("FeatureToggleAccessControl").Value);
        }
    }
}
