/*
 * Moves modules between 8.0.6 and 8.1 by touching two different modules. It adds or removes
 * SkipConfirmClickToDial in the module named General and ScreenSelection in the module named
 * ScreenRecording. Every module gets its version stamped, and the two name checks are separate
 * ifs, so each module is matched against both and changed only where its name fits. Both functions
 * call OnMigrated after their changes and always return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations
{
    public class Migration8_1 : MigrationBase
    {
        private const string SKIP_CONFIRM_CLICK_TO_DIAL = "SkipConfirmClickToDial";
        private const string SCREEN_SELECTION = "ScreenSelection";

        public Migration8_1()
        {
            this.Up = new Version(8, 1, 0, 0);
            this.UpFunc = this.UpFuncPrivate;
            this.Down = new Version(8, 0, 6, 0);
            this.DownFunc = this.DownFuncPrivate;
        }

        private bool UpFuncPrivate(ConfigModule configModule)
        {
            configModule.Version = this.Up;

            if (configModule.Name.Equals("General"))
            {
                // The case-insensitive existence check keeps an item already stored under any
                // casing and prevents duplicates when the step runs again.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SKIP_CONFIRM_CLICK_TO_DIAL, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // The constructor receives an empty string here, while the initializer sets
                    // the current value to "False".
                    var value = new ConfigurableValue(SKIP_CONFIRM_CLICK_TO_DIAL, "Dial direct, skip confirm call button when set to TRUE", true, string.Empty, true, true) { Value = "False" };
                    configModule.ConfigurableItems.Add(value);
                }
            }

            if (configModule.Name.Equals("ScreenRecording"))
            {
                // The ScreenRecording module gets the same existence check, so a repeated upgrade
                // adds nothing more.
                if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SCREEN_SELECTION, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // ScreenSelection starts with an empty string as both the constructor argument
                    // and the current value.
                    var value = new ConfigurableValue(SCREEN_SELECTION, "Select the screens that should be recorded", true, string.Empty, true, true) { Value = string.Empty };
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
                // Each module's downgrade removes only the single name that its upgrade branch
                // added.
                string[] itemsToRemove = new string[] { SKIP_CONFIRM_CLICK_TO_DIAL };
                foreach (var item in itemsToRemove)
                {
                    var installedItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));
                    if (installedItem != null)
                    {
                        configModule.ConfigurableItems.Remove(installedItem);
                    }
                }
            }

            if (configModule.Name.Equals("ScreenRecording"))
            {
                string[] itemsToRemove = new string[] { SCREEN_SELECTION };
                foreach (var item in itemsToRemove)
                {
                    // This lookup is case-sensitive, so only an exact-case ScreenSelection item is
                    // removed.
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
