/*
 * Moves modules between 6.9 and 6.9.4 by adding or removing one EnableDesktopNotifications item in
 * the General module. Every module gets its version stamped, but only General has its items
 * changed. Both functions call OnMigrated after their changes and always return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration6_9_4 : MigrationBase
    {
        private const string ENABLE_DESKTOP_NOTIFICATIONS = "EnableDesktopNotifications";

        public Migration6_9_4()
        {
            this.Up = new Version(6, 9, 4, 0);
            this.UpFunc = this.UpFuncPrivate;
            // The downgrade goes to 6.9.0, which is Migration6_9's Up version, so no step sits
            // between the two.
            this.Down = new Version(6, 9, 0, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // The existence check ignores case, so any casing of the name already present
                // keeps the upgrade from adding a duplicate.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ENABLE_DESKTOP_NOTIFICATIONS, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // A newly added item starts with its value set to "False".
                    var value = new ConfigurableValue(ENABLE_DESKTOP_NOTIFICATIONS, "Show notifications but only available for Windows 10 or higher when set to TRUE", true, "False", true, true) { Value = "False" };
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
                string[] itemsToRemove = new string[] { ENABLE_DESKTOP_NOTIFICATIONS };
                foreach (var item in itemsToRemove)
                {
                    // The removal lookup is case-sensitive, so an item stored under another casing
                    // stays in place after a downgrade.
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
