/*
 * Moves a configuration module between versions 8.1.5 and 8.2 by shifting settings between two
 * modules. Up adds four items to the General module and deletes the two recording-button items
 * from the ScreenRecording module. Down deletes those four and re-adds the two buttons. Module
 * names are compared case-sensitively, so a module with any other name only gets its version
 * stamped. Both directions call OnMigrated and return true whatever changed.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;
public class Migration8_2 : MigrationBase
{
    /// <summary>
    /// The two button names belong to ScreenRecording; the other four constants name General items.
    /// </summary>
    private const string SHOW_INCOMING_RECORDING_BUTTON = "ShowIncomingRecordingButton";
    private const string SHOW_OUTGOING_RECORDING_BUTTON = "ShowOutgoingRecordingButton";
    private const string DIAL_COUNTRY_CODE = "DialCountryCode";
    private const string FEATURETOGGLE_ACCESSCONTROL = "FeatureToggleAccessControl";
    private const string FEATURETOGGLE_ACCESSCONTROL_URL = "FeatureToggleAccessControlUrl";
    private const string DISABLE_RESTORE_ACTIVE_WINDOW = "DisableRestoreActiveWindow";

    public Migration8_2()
    {
        this.Up = new(8, 2, 0, 0);
        this.UpFunc = this.UpFuncPrivate;

        this.Down = new(8, 1, 5, 0);
        this.DownFunc = this.DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        // The version is set before any item change, so it is updated even for modules this
        // migration otherwise leaves alone.
        configModule.Version = this.Up;

        if (configModule.Name.Equals("General"))
        {
            // Each of these three additions is skipped when an item of that name already exists in
            // any casing, which keeps the existing value.
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(DIAL_COUNTRY_CODE, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // Starts with an empty value rather than a boolean string.
                configModule.ConfigurableItems.Add(new ConfigurableValue(DIAL_COUNTRY_CODE, "Dial with already filled in country code", true, string.Empty, true, true) { Value = string.Empty });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(FEATURETOGGLE_ACCESSCONTROL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(FEATURETOGGLE_ACCESSCONTROL, "Use the newest security to connect with the UCC services", true, string.Empty, true, true) { Value = bool.FalseString });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(FEATURETOGGLE_ACCESSCONTROL_URL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(FEATURETOGGLE_ACCESSCONTROL_URL, "Feature Toggle Access Control url", true, string.Empty, true, true) { Value = string.Empty });
            }

            configModule.ConfigurableItems.Add(new ConfigurableValue(DISABLE_RESTORE_ACTIVE_WINDOW, "Do not restore previous active window after auto accept call", true, string.Empty, true, true) { Value = bool.FalseString });
        }

        if (configModule.Name.Equals("ScreenRecording"))
        {
            // remove these 2 configurable items from screenrecording
            foreach (var item in new[] { SHOW_INCOMING_RECORDING_BUTTON, SHOW_OUTGOING_RECORDING_BUTTON})
            {
                // Matching is case-sensitive, and only the first item with each name is removed.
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

    private bool DownFuncPrivate(ConfigModule configModule)
    {
        // Down stamps 8.1.5, the version Migration8_1_5 moves up to.
        configModule.Version = this.Down;

        if (configModule.Name.Equals("General"))
        {
            // Removes the four General items added by Up, each matched by exact name; a missing
            // one is skipped.
            foreach (var item in new[] { DIAL_COUNTRY_CODE, FEATURETOGGLE_ACCESSCONTROL, FEATURETOGGLE_ACCESSCONTROL_URL, DISABLE_RESTORE_ACTIVE_WINDOW })
            {
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));

                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        if (configModule.Name.Equals("ScreenRecording"))
        {
            // Down re-creates the button items with both the fourth argument and Value set to
            // "True", unless one already exists in any casing.
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_INCOMING_RECORDING_BUTTON, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_INCOMING_RECORDING_BUTTON, "Show the incoming recording option button in the 'Screen Recording' settings window.", true, bool.TrueString, true, true) { Value = bool.TrueString });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_OUTGOING_RECORDING_BUTTON, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_OUTGOING_RECORDING_BUTTON, "Show the outgoing recording option button in the 'Screen Recording' settings window.", true, bool.TrueString, true, true) { Value = bool.TrueString });
            }
        }
        OnMigrated();

        return true;
    }
}
