/*
 * Moves a configuration module between versions 6.3 and 6.4 by adding or removing the
 * AttachedToRightSide setting in the "General" module. Every module has its version stamped, then
 * OnMigrated is called and true is returned.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;

public class Migration6_4 : MigrationBase
{
    private const string ATTACHED_TO_RIGHT_SIDE = "AttachedToRightSide";

    public Migration6_4()
    {
        Up = new Version(6, 4);
        UpFunc = UpFuncPrivate;

        Down = new Version(6, 3);
        DownFunc = DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = Up;

        if (configModule.Name.Equals("General"))
        {
            // The case-insensitive existence check keeps a repeated upgrade from adding the key
            // twice. The new item starts with "False" as both default and value.
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ATTACHED_TO_RIGHT_SIDE, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(ATTACHED_TO_RIGHT_SIDE, "Snapper is attached to right side of primary screen when set to TRUE", true, false.ToString(), true) { Value = false.ToString() });
            }
        }

        OnMigrated();

        return true;
    }

    private bool DownFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = Down;

        if (configModule.Name.Equals("General"))
        {
            // A one-element array keeps the same loop shape as the other downgrades. The match
            // here is case sensitive and removes at most one item.
            foreach (string key in new[] { ATTACHED_TO_RIGHT_SIDE })
            {
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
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
