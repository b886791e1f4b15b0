/*
 * Moves modules between 6.9.8 and 8.0.0 by adding or removing two items, SnapperLayout and
 * StaysOpen, in the General module. Every module gets its version stamped, but only General has
 * its items changed. The two items are handled independently, so either one can be added while the
 * other already exists. Both functions call OnMigrated after their changes and always return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration8_0_0 : MigrationBase
    {
        private const string SNAPPER_LAYOUT = "SnapperLayout";
        private const string STAYS_OPEN = "StaysOpen";

        public Migration8_0_0()
        {
            this.Up = new Version(8, 0, 0, 0);
            this.UpFunc = this.UpFuncPrivate;
            // The downgrade target 6.9.8 matches Migration6_9_8's Up version.
            this.Down = new Version(6, 9, 8, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // Existence is tested case-insensitively per item, so a module that already has
                // SnapperLayout still receives StaysOpen if that one is missing.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SNAPPER_LAYOUT, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // The current value is the enum member name Classic, taken from
                    // SnapperLayoutType through ToString.
                    var value = new ConfigurableValue(SNAPPER_LAYOUT, "Changes layout of Snapper to classic or modern", true, "False", true, true) { Value = SnapperLayoutType.Classic.ToString() };
                    configModule.ConfigurableItems.Add(value);
                }

                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(STAYS_OPEN, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // A newly added StaysOpen item starts with the value "False".
                    var value = new ConfigurableValue(STAYS_OPEN, "Snapper stays open if you click outside the window when set to TRUE", true, "False", true, true) { Value = "False" };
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
                // Both names are removed in one pass. A name that is absent, or stored under
                // different casing, is skipped without error because the lookup returns null.
                string[] itemsToRemove = new string[] { SNAPPER_LAYOUT, STAYS_OPEN };
                foreach (var item in itemsToRemove)
                {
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
