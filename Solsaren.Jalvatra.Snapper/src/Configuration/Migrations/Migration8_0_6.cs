/*
 * Moves modules between 8.0.0 and 8.0.6 by adding or removing the same TeamsIdentityProperty item
 * that Migration6_9_8 handles. On the upgrade, a General module that already holds the item under
 * any casing is left unchanged. On the downgrade, an exact-case item is removed whichever step
 * added it. Every module gets its version stamped, and both functions call OnMigrated and return
 * true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration8_0_6 : MigrationBase
    {
        private const string TEAMS_IDENTITY_PROPERTY = "TeamsIdentityProperty";

        public Migration8_0_6()
        {
            this.Up = new Version(8, 0, 6, 0);
            this.UpFunc = this.UpFuncPrivate;
            this.Down = new Version(8, 0, 0, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // When the module already came through Migration6_9_8, this check finds the item
                // and adds nothing.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(TEAMS_IDENTITY_PROPERTY, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // The value is the UPN member name of TeamsIdentityProperty, the same default
                    // the 6.9.8 step uses.
                    var value = new ConfigurableValue(TEAMS_IDENTITY_PROPERTY, "Property that will used in Snapper as identity when using Teams", true, TeamsIdentityProperty.UPN.ToString(), true, true) { Value = TeamsIdentityProperty.UPN.ToString() };
                    configModule.ConfigurableItems.Add(value);
                }
            }

            this.OnMigrated();
            return true;
        }

        private bool DownFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Down;

            if (configModule.Name.Equals("General"))
            {
                string[] itemsToRemove = new string[] { TEAMS_IDENTITY_PROPERTY };
                foreach (var item in itemsToRemove)
                {
                    // The case-sensitive match removes the item only when its stored name has this
                    // exact casing.
                    var installedItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));
                    if (installedItem != null)
                    {
                        configModule.ConfigurableItems.Remove(installedItem);
                    }
                }
            }

            this.OnMigrated();
            return true;
        }
    }
}
