/*
 * Carries the plug-in announced by PluginLoaded, once it has been created and initialised.
 */
using System;

namespace Solsaren.Jalvatra.Client.Core.Interface
{
    public class PluginEventArgs : EventArgs
    {
        public PluginEventArgs(Generic.Plugin.Plugin plugin)
        {
            Plugin = plugin;
        }

        public Generic.Plugin.Plugin Plugin { get; }
    }
}
