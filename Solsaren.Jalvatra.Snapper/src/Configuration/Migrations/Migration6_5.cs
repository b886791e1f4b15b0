/*
 * Moves a configuration module between versions 6.4 and 6.5. The upgrade adds two flags to
 * "General", one for the wrap-up menu button and one for audio recording control, both starting
 * "False". It also adds two recording-button flags to "ScreenRecording", both starting "True". The
 * downgrade removes the same keys from the same modules. In both directions the version is stamped
 * first, OnMigrated follows, and true is returned.
 */
using System;
using System.Linq;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Snapper.Configuration.Migrations;

public class Migration6_5 : MigrationBase
{
    private const string SHOW_INCOMING_RECORDING_BUTTON = "ShowIncomingRecordingButton";
    private const string SHOW_OUTGOING_RECORDING_BUTTON = "ShowOutgoingRecordingButton";

    /// <summary>
    /// These two keys belong to the "General" module, while the two above belong to
    /// "ScreenRecording".
    /// </summary>
    private const string SHOW_WRAP_UP_MENU_BUTTON = "ShowWrapupMenuButton";
    private const string ENABLE_AUDIO_RECORDING_CONTROL = "EnableAudioRecordingControl";

    public Migration6_5()
    {
        Up = new Version(6, 5);
        UpFunc = UpFuncPrivate;

        Down = new Version(6, 4);
        DownFunc = DownFuncPrivate;
    }

    private bool UpFuncPrivate(ConfigModule configModule)
    {
        // The version is stamped unconditionally, before any module-name check.
        configModule.Version = Up;

        if (configModule.Name.Equals("General"))
        {
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_WRAP_UP_MENU_BUTTON, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // Both General flags use the five-argument constructor, with "False" as both
                // default and value.
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_WRAP_UP_MENU_BUTTON, "Show the button in the menu when set to TRUE", true, false.ToString(), true) { Value = false.ToString() });
            }
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(ENABLE_AUDIO_RECORDING_CONTROL, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(ENABLE_AUDIO_RECORDING_CONTROL, "Start, resume, pause or stop the 'Audio Recording' when set to TRUE", true, false.ToString(), true) { Value = false.ToString() });
            }
        }

        if (configModule.Name.Equals("ScreenRecording"))
        {
            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_INCOMING_RECORDING_BUTTON, StringComparison.OrdinalIgnoreCase)) == null)
            {
                // These items use the four-argument constructor and start at "True", so both
                // buttons count as shown after migration until someone changes the value.
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_INCOMING_RECORDING_BUTTON, "Show the incoming recording option button in the 'Screen Recording' settings window.", true, true.ToString()) { Value = true.ToString() });
            }

            if (configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(SHOW_OUTGOING_RECORDING_BUTTON, StringComparison.OrdinalIgnoreCase)) == null)
            {
                configModule.ConfigurableItems.Add(new ConfigurableValue(SHOW_OUTGOING_RECORDING_BUTTON, "Show the outgoing recording option button in the 'Screen Recording' settings window.", true, true.ToString()) { Value = true.ToString() });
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
            foreach (string key in new[] { SHOW_WRAP_UP_MENU_BUTTON, ENABLE_AUDIO_RECORDING_CONTROL })
            {
                // The match is exact and case sensitive, and only the first item per key is
                // removed.
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        if (configModule.Name.Equals("ScreenRecording"))
        {
            // The ScreenRecording keys are removed the same way, with a case-sensitive,
            // first-match-only lookup.
            foreach (string key in new[] { SHOW_INCOMING_RECORDING_BUTTON, SHOW_OUTGOING_RECORDING_BUTTON })
            {
                var configurableItem = configModule.ConfigurableItems.FirstOrDefault(c => c.Name.Equals(key));
                if (configurableItem != null)
                {
                    configModule.ConfigurableItems.Remove(configurableItem);
                }
            }
        }

        OnMigrated();

        // Returns true regardless of whether any key was present.
        return true;
    }
}
