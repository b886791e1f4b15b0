/*
 * Migrates configuration modules between versions 6.1 and 6.2. Up adds an IsUpdateAgentPresence
 * value of "False" to each group of the Ucc module that lacks one, and Down removes it again. Both
 * stamp every module they receive with the target version, call OnMigrated and report success.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration6_2 : MigrationBase
    {
        /// <summary>
        /// Up and Down are the versions this migration moves to and from; UpFunc and DownFunc run
        /// once per module.
        /// </summary>
        public Migration6_2()
        {
            // Version 6.2
            Up = new Version(6, 2, 0, 0);
            UpFunc = UpFuncPrivate;

            // Version 6.1
            Down = new Version(6, 1, 0, 0);
            DownFunc = DownFuncPrivate;
        }

        /// <summary>
        /// The item name is matched case-insensitively, so a group that already holds it in any
        /// casing keeps its value. The module name match is case-sensitive.
        /// </summary>
        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = Up;
            if (configModule.Name.Equals("UccModule"))
            {
                foreach (var ccGroup in configModule.Groups())
                {
                    var isAgentPresenceUpdateConfigItem =
                        ccGroup.ConfigurableItems.FirstOrDefault(c =>
                            c.Name.Equals("IsUpdateAgentPresence", StringComparison.OrdinalIgnoreCase));

                    if (isAgentPresenceUpdateConfigItem == null)
                    {
                        // Set default to false
                        ccGroup.ConfigurableItems.Add(new ConfigurableValue("IsUpdateAgentPresence", null, false, null, true, true) { Value = "False"});
                    }
                }
            }
            OnMigrated();
            return true;
        }

        private bool DownFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = Down;

            if (configModule.Name.Equals("UccModule"))
            {
                foreach (var ccGroup in configModule.Groups())
                {
                    var callPropertyServiceConfigItem =
                        ccGroup.ConfigurableItems.FirstOrDefault(c =>
                            c.Name.Equals("IsUpdateAgentPresence", StringComparison.OrdinalIgnoreCase));

                    if (callPropertyServiceConfigItem != null)
                    {
                        // Only the first matching item in each group is removed.
                        ccGroup.ConfigurableItems.Remove(callPropertyServiceConfigItem);
                    }
                }
            }


            OnMigrated();
            return true;
        }
    }
}
