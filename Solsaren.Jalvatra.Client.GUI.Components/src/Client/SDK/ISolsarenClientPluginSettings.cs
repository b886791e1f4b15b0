using System.Windows.Controls;

namespace Solsaren.Jalvatra.Client.SDK
{
    /// <summary>
    /// A plug-in with settings: the settings page shows its control, the V8 layout the V8 one.
    /// </summary>
    public interface ISolsarenClientPluginSettings
    {
        UserControl SettingsControl { get; }

        /// <summary>
        /// Null when the plug-in has no V8 control; the settings page then shows SettingsControl.
        /// </summary>
        UserControl SettingsControlV8 { get; }
    }
}
