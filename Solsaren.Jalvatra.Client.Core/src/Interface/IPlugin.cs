using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Core.Interface
{
    /// <summary>
    /// The plug-ins of the program: LoadAll loads them, each is announced by PluginLoaded once it
    /// is initialised, and Plugins lists those loaded so far.
    /// </summary>
    public interface IPlugin
    {
        event EventHandler<PluginEventArgs> PluginLoaded;

        IEnumerable<Generic.Plugin.Plugin> Plugins { get; }

        void LoadAll();
    }
}
