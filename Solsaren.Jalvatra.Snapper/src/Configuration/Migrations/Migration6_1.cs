/*
 * Moves configuration modules between version 6.0 and 6.1. The constructor hands an up function
 * and a down function to MigrationBase; each takes one ConfigModule and returns true. Going up,
 * every group of the module named UccModule gets a CallPropertyService address built from its
 * DashboardHub value, and the module named ScreenRecording gets an EnableCallPropertyService
 * switch. Going down removes both wherever they exist. Both directions stamp the module's version
 * first and call OnMigrated last, whatever the module's name.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    /// <summary>
    /// Adds the call property service settings going up to 6.1 and removes them again going down to
    /// 6.0.
    /// </summary>
    public class Migration6_1 : MigrationBase
    {
        /// <summary>
        /// Up and Down are the two versions this migration connects, and UpFunc and DownFunc are
        /// the matching steps.
        /// </summary>
        public Migration6_1()
        {
            // Version 6.1
            Up = new Version(6, 1, 0, 0);
            UpFunc = UpFuncPrivate;

            // Version 6
            Down = new Version(6, 0, 0, 0);
            DownFunc = DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            // The version is set before the name checks, so a module with any other name is still
            // stamped as 6.1 with nothing else changed.
            configModule.Version = Up;
            // The module name is compared with String.Equals, which is ordinal and case-sensitive,
            // while item lookups below ignore case.
            if (configModule.Name.Equals("UccModule"))
            {
                // Each group of the module gets its own entry, taken from that group's own
                // DashboardHub.
                foreach (var ccGroup in configModule.Groups())
                {
                    var callPropertyServiceConfigItem =
                        ccGroup.ConfigurableItems.FirstOrDefault(c =>
                            c.Name.Equals("CallPropertyService", StringComparison.OrdinalIgnoreCase));

                    // Existing entries are left untouched, so running the migration again adds no
                    // duplicates.
                    if (callPropertyServiceConfigItem == null)
                    {
                        // The group is expected to hold a DashboardHub item, because its Value is
                        // read without a null check.
                        var dashboardConfigItem = ccGroup.Value("DashboardHub").Value;
                        var callPropertyServiceConfig =
                            $"{dashboardConfigItem.Substring(0, Math.Max(0, dashboardConfigItem.LastIndexOf('/')))}/CallPropertyService/CallPropertyManager.svc";

                        // The value is assigned in the object initializer after construction, so
                        // the entry holds the derived address rather than a constructor default.
                        ccGroup.ConfigurableItems.Add(new ConfigurableValue("CallPropertyService", null, false, null, true,true)
                        {
                            Value = callPropertyServiceConfig
                        });
                    }
                }
            }

            // The switch lives directly on the ScreenRecording module, not in its groups, so it is
            // looked up and added once per module.
            if (configModule.Name.Equals("ScreenRecording"))
            {
                var enabledCallPropertyServiceConfigItem =
                    configModule.ConfigurableItems.FirstOrDefault(c =>
                        c.Name.Equals("EnableCallPropertyService", StringComparison.OrdinalIgnoreCase));

                if (enabledCallPropertyServiceConfigItem == null)
                {
                    // The switch is added disabled by default, as the string "False".
                    configModule.ConfigurableItems.Add(new ConfigurableValue("EnableCallPropertyService",
                        "Save SharePoint upload URL to UCC database is enabled when set to true", true,
                        false.ToString(),true,true));
                }
            }

            OnMigrated();
            return true;
        }

        /// <summary>
        /// Undoes the up step: sets the module's version to 6.0 and drops the two entries if they
        /// are present.
        /// </summary>
        private bool DownFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = Down;

            if (configModule.Name.Equals("UccModule"))
            {
                foreach (var ccGroup in configModule.Groups())
                {
                    var callPropertyServiceConfigItem =
                        ccGroup.ConfigurableItems.FirstOrDefault(c =>
                            c.Name.Equals("CallPropertyService", StringComparison.OrdinalIgnoreCase));

                    // Going down removes only entries that exist, so a module never migrated up is
                    // handled as well.
                    if (callPropertyServiceConfigItem != null)
                    {
                        // FirstOrDefault has already finished enumerating, so removing from the
                        // group's item list is safe; only the first case-insensitive match is
                        // removed.
                        ccGroup.ConfigurableItems.Remove(callPropertyServiceConfigItem);
                    }
                }
            }

            if (configModule.Name.Equals("ScreenRecording"))
            {
                var enabledCallPropertyServiceConfigItem =
                    configModule.ConfigurableItems.FirstOrDefault(c =>
                        c.Name.Equals("EnableCallPropertyService", StringComparison.OrdinalIgnoreCase));

                if (enabledCallPropertyServiceConfigItem != null)
                {
                    configModule.ConfigurableItems.Remove(enabledCallPropertyServiceConfigItem);
                }
            }

            OnMigrated();
            return true;
        }
    }
}
