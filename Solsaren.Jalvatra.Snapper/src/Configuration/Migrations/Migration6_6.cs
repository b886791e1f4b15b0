/*
 * Moves a configuration module between versions 6.5 and 6.6 by adding three settings to "General"
 * on the way up and removing them on the way down. The client type and the presence-change timer
 * option start as the name of their enum member None, and the Teams client id starts empty. Each
 * call stamps the version, calls OnMigrated and returns true.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;

public class Migration6_6 : MigrationBase
{
    private const string CLIENT_TYPE = "ClientType";
    private const string TEAMS_CLIENT_ID = "TeamsClientId";
    private const string SHOW_AGENT_LAST_PRESENCE_CHANGE_TIMER = "ShowAgentLastPresenceChangeTimer";

    public Migration6_6()
    {
        Up = new Version(6, 6);
        UpFunc = UpFuncPrivate;

        Down = new Version(6, 5);
        DownFunc = DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = Up;

        if (configModule.Name.Equals("General"))
        {
            // Matching ignores case, so an existing "clienttype" entry prevents a duplicate from
            // being added.
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(CLIENT_TYPE, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // ClientType.None.ToString() gives the member name "None", so the stored text is
                // the enum name rather than its numeric value.
                configModule.ConfigurableItems.Add(new ConfigurableValue(CLIENT_TYPE, "Type of the client the Snapper will interact with", true, ClientType.None.ToString()) { Value = ClientType.None.ToString() });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(TEAMS_CLIENT_ID, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // Both the default and the current value are the empty string.
                configModule.ConfigurableItems.Add(new ConfigurableValue(TEAMS_CLIENT_ID, "ClientId of Graph API that will be used to authenticatie with Teams", true, string.Empty) { Value = string.Empty });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_AGENT_LAST_PRESENCE_CHANGE_TIMER, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // The timer option is stored the same way as the client type, as the enum member
                // name "None".
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_AGENT_LAST_PRESENCE_CHANGE_TIMER, "Show the agent last presence change timer if you are Supervisor", true, LastPresenceChangeTimerOption.None.ToString()) { Value = LastPresenceChangeTimerOption.None.ToString() });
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
            foreach (string key in new[] { CLIENT_TYPE, TEAMS_CLIENT_ID, SHOW_AGENT_LAST_PRESENCE_CHANGE_TIMER })
            {
                // Unlike the upgrade, this lookup is case sensitive and removes only the first
                // match for each key.
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        OnMigrated();

        // Returns true whether or not any of the three keys existed.
        return true;
    }
}
