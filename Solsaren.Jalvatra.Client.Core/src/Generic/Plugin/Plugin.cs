using Solsaren.Jalvatra.Client.Core.System.PluginManager;
using Solsaren.Jalvatra.Client.SDK;

namespace Solsaren.Jalvatra.Client.Core.Generic.Plugin
{
    /// <summary>
    /// A loaded plug-in: the plug-in object and what its assembly says of it.
    /// </summary>
    public class Plugin
    {
        public Plugin(ISolsarenClientPlugin solsarenClientPlugin, PluginInfo pluginInfo)
        {
            SolsarenClientPlugin = solsarenClientPlugin;
            PluginInfo = pluginInfo;
        }

        public ISolsarenClientPlugin SolsarenClientPlugin { get; }

        public PluginInfo PluginInfo { get; }
    }
}
