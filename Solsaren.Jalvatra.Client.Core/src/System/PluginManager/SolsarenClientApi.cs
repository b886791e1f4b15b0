using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Core.SDK.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Client.Core.System.PluginManager
{
    /// <summary>
    /// What one plug-in is handed: its own configuration module, and the core's contact centres
    /// with the core's events of their coming and going.
    /// </summary>
    internal class SolsarenClientApi : ISolsarenClientApi
    {
        private readonly Core _core;

        internal SolsarenClientApi(Core core, ConfigModule configModule)
        {
            _core = core;
            ConfigModule = configModule;
        }

        public event EventHandler<UccManagerEventArgs> UccManagerAdded
        {
            add => _core.UccManagerAdded += value;
            remove => _core.UccManagerAdded -= value;
        }

        public event EventHandler<UccManagerEventArgs> UccManagerRemoved
        {
            add => _core.UccManagerRemoved += value;
            remove => _core.UccManagerRemoved -= value;
        }

        public ConfigModule ConfigModule { get; }

        public IEnumerable<IUccManager> UccManagers => _core.UccManagers;
    }
}
