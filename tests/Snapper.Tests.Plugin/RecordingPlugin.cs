using System.Linq;
using Solsaren.Jalvatra.Client.Core.SDK.Interface;
using Solsaren.Jalvatra.Client.SDK;
using Solsaren.Jalvatra.Configuration;

namespace Snapper.Tests.Plugin
{
    /// <summary>
    /// Keeps in its own configuration module, committed, the contact centres the program handed it
    /// at Init ("UccManagers") and the last one added and removed since ("Added", "Removed").
    /// </summary>
    public class RecordingPlugin : ISolsarenClientPlugin
    {
        public void Init(ISolsarenClientApi solsarenClientApi)
        {
            var configModule = solsarenClientApi.ConfigModule;
            Record(configModule, "UccManagers", string.Join(",", solsarenClientApi.UccManagers.Select(uccManager => uccManager.Name)));
            solsarenClientApi.UccManagerAdded += (sender, e) => Record(configModule, "Added", e.UccManager.Name);
            solsarenClientApi.UccManagerRemoved += (sender, e) => Record(configModule, "Removed", e.UccManager.Name);
        }

        private static void Record(ConfigModule configModule, string name, string value)
        {
            var configurableValue = configModule.Value(name);
            if (configurableValue == null)
            {
                configModule.AddItem(new ConfigurableValue(name, null, false, value));
            }
            else
            {
                configurableValue.Value = value;
            }

            configModule.Commit();
        }
    }
}
