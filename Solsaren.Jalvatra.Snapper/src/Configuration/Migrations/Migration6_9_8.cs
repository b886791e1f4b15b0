/*
 * Moves modules between 6.9.4 and 6.9.8 by adding or removing a TeamsIdentityProperty item in the
 * General module. Every module gets its version stamped, but only General has its items changed.
 * Both functions call OnMigrated after their changes and always return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration6_9_8 : MigrationBase
    {
        private const string TEAMS_IDENTITY_PROPERTY = "TeamsIdentityProperty";

        public Migration6_9_8()
        {
            this.Up = new Version(6, 9, 8, 0);
            this.UpFunc = this.UpFuncPrivate;
            this.Down = new Version(6, 9, 4, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // The case-insensitive check makes the upgrade repeatable. It also means a General
                // module that already holds the item keeps its current value rather than being
                // reset.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(TEAMS_IDENTITY_PROPERTY, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // The new item's text is the name of the UPN member of TeamsIdentityProperty,
                    // produced by ToString on the enum.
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
                // Only this one name is listed, so any other item added by a later step survives
                // this downgrade.
                string[] itemsToRemove = new string[] { TEAMS_IDENTITY_PROPERTY };
                foreach (var item in itemsToRemove)
                {
                    // This lookup is case-sensitive, so only an exact-case item is removed.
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
