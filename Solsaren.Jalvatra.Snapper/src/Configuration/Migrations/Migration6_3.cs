/*
 * Moves a configuration module between schema versions 6.2 and 6.3. On the way up it stamps the
 * module with 6.3. It then adds two auto-answer settings to the "General" module and four hub
 * credential settings to every group of the "UccModule" module. On the way down it stamps 6.2 and
 * removes those same keys. A module with any other name only has its version changed, and both
 * directions call OnMigrated and then return true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;

public class Migration6_3 : MigrationBase
{
    /// <summary>
    /// Setting keys shared by both directions: the upgrade matches them ignoring case, while the
    /// downgrade matches them exactly.
    /// </summary>
    private const string ENABLE_AUTO_ANSWER_UCC = "EnableAutomaticUccAnswer";
    private const string AUTO_ANSWER_INTERVAL = "AutomaticAnswerInterval";
    private const string DASHBOARDHUB_USERNAME = "DashboardHub_Username";
    private const string DASHBOARDHUB_PASSWORD = "DashboardHub_Password";
    private const string ATTENDANTHUB_USERNAME = "AttendantHub_Username";
    private const string ATTENDANTHUB_PASSWORD = "AttendantHub_Password";

    /// <summary>
    /// Hands the base class the version pair and the two delegates: UpFuncPrivate leads to 6.3, and
    /// DownFuncPrivate leads back to 6.2.
    /// </summary>
    public Migration6_3()
    {
        Up = new Version(6, 3);
        UpFunc = UpFuncPrivate;

        Down = new Version(6, 2);
        DownFunc = DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        // The version is set before any name check, so a module that matches neither name still
        // ends up marked 6.3.
        configModule.Version = Up;

        if (configModule.Name.Equals("General"))
        {
            // The item is added only when no item of that name exists, compared without regard to
            // case, so running the upgrade twice creates no duplicate. For example, an existing
            // item named "enableautomaticuccanswer" blocks this add.
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ENABLE_AUTO_ANSWER_UCC, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // Both the default and the current value are "False", the text that bool.ToString
                // produces, so the setting starts switched off.
                configModule.ConfigurableItems.Add(new ConfigurableValue(ENABLE_AUTO_ANSWER_UCC, "Auto accept only UCC calls", true, false.ToString(), true) { Value = false.ToString() });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(AUTO_ANSWER_INTERVAL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // The interval starts as "0" for both the default and the current value.
                configModule.ConfigurableItems.Add(new ConfigurableValue(AUTO_ANSWER_INTERVAL, "Interval when the call gets auto accept", true, 0.ToString(), true) { Value = 0.ToString() });
            }
        }

        if (configModule.Name.Equals("UccModule"))
        {
            // Each group is checked and filled separately, so every group ends up with its own
            // copy of the four credential keys.
            foreach (var group in configModule.Groups())
            {
                if (group.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(DASHBOARDHUB_USERNAME, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // Credential items get a null default and an empty current value, unlike the
                    // General items, which get a text default.
                    group.ConfigurableItems.Add(new ConfigurableValue(DASHBOARDHUB_USERNAME, "Username for secure DashboardService authentication", false, null) { Value = string.Empty });
                }
                if (group.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(DASHBOARDHUB_PASSWORD, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    group.ConfigurableItems.Add(new ConfigurableValue(DASHBOARDHUB_PASSWORD, "Password for secure DashboardService authentication", false, null) { Value = string.Empty });
                }
                if (group.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ATTENDANTHUB_USERNAME, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    group.ConfigurableItems.Add(new ConfigurableValue(ATTENDANTHUB_USERNAME, "Username for secure AttendantService authentication", false, null) { Value = string.Empty });
                }
                if (group.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ATTENDANTHUB_PASSWORD, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    group.ConfigurableItems.Add(new ConfigurableValue(ATTENDANTHUB_PASSWORD, "Password for secure AttendantService authentication", false, null) { Value = string.Empty });
                }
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
            foreach (string key in new[] { ENABLE_AUTO_ANSWER_UCC, AUTO_ANSWER_INTERVAL })
            {
                // This lookup uses plain string.Equals, which is case sensitive, so an item whose
                // name differs only by case stays in place. Only the first match for each key is
                // removed.
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        if (configModule.Name.Equals("UccModule"))
        {
            foreach (var group in configModule.Groups())
            {
                foreach (string key in new[] { DASHBOARDHUB_USERNAME, DASHBOARDHUB_PASSWORD, ATTENDANTHUB_USERNAME, ATTENDANTHUB_PASSWORD })
                {
                    // The same exact, first-match removal is applied to every group, one key at a
                    // time.
                    var configurableItem = group.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
                    if (configurableItem != null)
                    {
                        group.ConfigurableItems.Remove(configurableItem);
                    }
                }
            }
        }

        OnMigrated();

        // Returns true whether or not anything was found to remove.
        return true;
    }
}
