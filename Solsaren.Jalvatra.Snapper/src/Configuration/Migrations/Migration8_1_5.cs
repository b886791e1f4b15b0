/*
 * Moves a configuration module between versions 8.1.3 and 8.1.5 by adding or removing the
 * EnableAdvancedStatistics setting in the General module. Down's target version equals
 * Migration8_1_3's Up, so the two chain. Both directions stamp the version first and change items
 * only for a module named exactly "General". They then raise Migrated and return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;
public class Migration8_1_5 : MigrationBase
{
    /// <summary>
    /// nameof makes the constant's value its own name, "EnableAdvancedStatistics", which is the
    /// stored item name.
    /// </summary>
    private const string EnableAdvancedStatistics = nameof(EnableAdvancedStatistics);

    public Migration8_1_5()
    {
        this.Up = new(8, 1, 5, 0);
        this.UpFunc = this.UpFuncPrivate;

        this.Down = new(8, 1, 3, 0);
        this.DownFunc = this.DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = this.Up;

        if (configModule.Name.Equals("General"))
        {
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(EnableAdvancedStatistics, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(EnableAdvancedStatistics, "Enable 'Advanced Statistics' when set to TRUE", true, string.Empty, true, true) { Value = bool.FalseString });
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
            foreach (var item in new[] { EnableAdvancedStatistics })
            {
                // Exact-case match here, while Up's presence check ignores case.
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
