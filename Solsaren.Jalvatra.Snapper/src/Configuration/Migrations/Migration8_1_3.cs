/*
 * Moves a configuration module between versions 8.1.0 and 8.1.3 by adding or removing one setting
 * in the General module. Each direction first stamps the module with its target version. It then
 * changes items only when the module's Name is exactly "General", compared case-sensitively.
 * Finally it raises Migrated through OnMigrated and returns true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;
public class Migration8_1_3 : MigrationBase
{
    private const string DISABLE_TEAMS_AUTHENTICATION_CACHE = "DisableTeamsAuthenticationCache";

    public Migration8_1_3()
    {
        this.Up = new(8, 1, 3, 0);
        this.UpFunc = this.UpFuncPrivate;

        this.Down = new(8, 1, 0, 0);
        this.DownFunc = this.DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = this.Up;

        if (configModule.Name.Equals("General"))
        {
            // The lookup ignores case, so an existing item with other casing is kept and no
            // duplicate is added; a new item starts as "False".
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(DISABLE_TEAMS_AUTHENTICATION_CACHE, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(DISABLE_TEAMS_AUTHENTICATION_CACHE, "Don't cache Teams authentication when set to TRUE", true, string.Empty, true, true) { Value = bool.FalseString });
            }
        }

        OnMigrated();

        return true;
    }

    private bool DownFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = this.Down;

        if (configModule.Name.Equals("General"))
        {
            foreach (var item in new[] { DISABLE_TEAMS_AUTHENTICATION_CACHE })
            {
                // Removal matches the name case-sensitively, unlike the case-insensitive check
                // used in Up.
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));

                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        OnMigrated();

        return true;
    }
}
