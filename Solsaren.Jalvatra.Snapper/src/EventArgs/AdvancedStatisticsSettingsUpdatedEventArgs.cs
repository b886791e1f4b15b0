/*
 * Carries an array of settings and an array of change flags, storing the references passed in as
 * they are.
 */
namespace Solsaren.Jalvatra.Snapper.EventArgs;

public class AdvancedStatisticsSettingsUpdatedEventArgs
{
    public AdvancedStatisticsSettingsUpdatedEventArgs(string[] settings, bool[] isChanged)
    {
        Settings = settings;
        IsChanged = isChanged;
    }

    public string[] Settings { get; }

    public bool[] IsChanged { get; }
}
