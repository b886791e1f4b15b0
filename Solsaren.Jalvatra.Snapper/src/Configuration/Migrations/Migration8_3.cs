/*
 * Renames a General-module setting between versions 8.2 and 8.3 while keeping its value: Up
 * replaces EnableAudioRecordingControl with EnableRecordingControl, and Down does the reverse.
 * Each direction removes the source item and remembers it. It then creates the target item with
 * the remembered Value, or "False" when no source existed. Only a module named exactly "General"
 * is changed; every module gets the new version, a Migrated event and a true result.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Configuration.Migrations;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;
public class Migration8_3 : MigrationBase
{
    private const string ENABLE_AUDIO_RECORDING_CONTROL = "EnableAudioRecordingControl";
    private const string ENABLE_RECORDING_CONTROL = "EnableRecordingControl";

    public Migration8_3()
    {
        this.Up = new(8, 3, 0, 0);
        this.UpFunc = this.UpFuncPrivate;

        this.Down = new(8, 2, 0, 0);
        this.DownFunc = this.DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        configModule.Version = this.Up;

        if (configModule.Name.Equals("General"))
        {
            // Stays null when the old item is absent, which makes the new item fall back to
            // "False".
            ConfigurableValue value = null;
            //remove old one and remember the value
            foreach (var item in new[] { ENABLE_AUDIO_RECORDING_CONTROL })
            {
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));

                if (configurableItem != null)
                {
                    // The cast requires the found item to be a ConfigurableValue; any other item
                    // type throws InvalidCastException.
                    value = (ConfigurableValue)configurableItem;
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }

            //add new one and set the remembered value
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ENABLE_RECORDING_CONTROL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // If EnableRecordingControl already exists, nothing is added and the removed
                // item's value is discarded. Example: old Value "True" gives a new item with Value
                // "True".
                configModule.ConfigurableItems.Add(new ConfigurableValue(ENABLE_RECORDING_CONTROL, "Start, resume, pause or stop the recording when set to TRUE", true, bool.FalseString, true, true) { Value = value != null ? value.Value : bool.FalseString });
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
            ConfigurableValue value = null;
            //remove new one and remember the value
            foreach (var item in new[] { ENABLE_RECORDING_CONTROL })
            {
                // Mirrors Up: the exact-case match removes EnableRecordingControl and keeps it for
                // its Value.
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(item));

                if (configurableItem != null)
                {
                    value = (ConfigurableValue)configurableItem;
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }

            //add old one and set the remembered value
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ENABLE_AUDIO_RECORDING_CONTROL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(ENABLE_AUDIO_RECORDING_CONTROL, "Start, resume, pause or stop the 'Audio Recording' when set to TRUE", true, bool.FalseString, true, true) { Value = value!=null ? value.Value : bool.FalseString});
            }
        }
        OnMigrated();

        return true;
    }
}
