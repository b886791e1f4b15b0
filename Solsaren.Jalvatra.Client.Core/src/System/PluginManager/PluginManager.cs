using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Solsaren.Jalvatra.Client.Core.Interface;
using Solsaren.Jalvatra.Client.SDK;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Core.System.PluginManager
{
    /// <summary>
    /// Loads the plug-ins from the Plugins folder beside the program, which the build of each
    /// plug-in fills: every public class of an assembly there that implements
    /// ISolsarenClientPlugin is created and initialised with its own configuration module and the
    /// core's contact centres, then announced by PluginLoaded. A file that is no assembly, or a
    /// plug-in that fails to load or to initialise, is logged and skipped.
    /// </summary>
    public class PluginManager : IPlugin
    {
        private const string PluginFolderName = "Plugins";
        private static readonly Logger _log = new Logger(nameof(PluginManager));

        private readonly Core _core;
        private readonly Solsaren.Jalvatra.Configuration.Configuration _configuration;
        private readonly string _pluginFolder;
        private readonly List<Generic.Plugin.Plugin> _plugins;

        public PluginManager(Core core, Solsaren.Jalvatra.Configuration.Configuration configuration)
            : this(core, configuration, Path.Combine(AppContext.BaseDirectory, PluginFolderName))
        {
        }

        internal PluginManager(Core core, Solsaren.Jalvatra.Configuration.Configuration configuration, string pluginFolder)
        {
            _log.Debug($"ctor {pluginFolder}", caller: ".ctor");

            _core = core;
            _configuration = configuration;
            _pluginFolder = pluginFolder;
            _plugins = new List<Generic.Plugin.Plugin>();
        }

        public event EventHandler<PluginEventArgs> PluginLoaded;

        /// <summary>
        /// The plug-ins loaded so far, in the order they were loaded.
        /// </summary>
        public IEnumerable<Generic.Plugin.Plugin> Plugins
        {
            get
            {
                lock (_plugins)
                {
                    return _plugins.ToList();
                }
            }
        }

        /// <summary>
        /// Loads the assemblies of the plug-in folder in the order of their names. Without the
        /// folder there is nothing to load.
        /// </summary>
        public void LoadAll()
        {
            if (!Directory.Exists(_pluginFolder))
            {
                _log.Info($"{nameof(LoadAll)} no plugin folder {_pluginFolder}");
                return;
            }

            foreach (var file in Directory.GetFiles(_pluginFolder, "*.dll").OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
            {
                Load(file);
            }
        }

        private void Load(string file)
        {
            Type[] pluginTypes;
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(file);
                pluginTypes = assembly.GetExportedTypes()
                    .Where(type => type.IsClass && !type.IsAbstract && typeof(ISolsarenClientPlugin).IsAssignableFrom(type))
                    .ToArray();
            }
            catch (Exception exception)
            {
                // A file that is no .NET assembly (BadImageFormatException), or one whose types need
                // assemblies that are not there.
                _log.Warn($"{nameof(Load)} {file} is not a plugin assembly and is skipped", exception);
                return;
            }

            if (pluginTypes.Length == 0)
            {
                _log.Info($"{nameof(Load)} {file} holds no plugin");
                return;
            }

            var pluginInfo = new PluginInfo(assembly);
            foreach (var pluginType in pluginTypes)
            {
                Generic.Plugin.Plugin plugin;
                try
                {
                    var solsarenClientPlugin = (ISolsarenClientPlugin)Activator.CreateInstance(pluginType);
                    solsarenClientPlugin.Init(new SolsarenClientApi(_core, GetConfigModule(pluginType, pluginInfo)));
                    plugin = new Generic.Plugin.Plugin(solsarenClientPlugin, pluginInfo);
                }
                catch (Exception exception)
                {
                    _log.Error($"{nameof(Load)} plugin {pluginType.FullName} of {file} failed to load and is skipped", exception);
                    continue;
                }

                lock (_plugins)
                {
                    _plugins.Add(plugin);
                }

                _log.Info($"{nameof(Load)} plugin {pluginInfo.PluginName} {pluginInfo.VendorVersion} ({pluginType.FullName}) loaded");
                PluginLoaded?.Invoke(this, new PluginEventArgs(plugin));
            }
        }

        /// <summary>
        /// The plug-in's module, named after its class; a plug-in without one gets an empty module.
        /// Committing the configuration tells its listeners of the new module, so that what the
        /// plug-in commits in it is saved with the configuration.
        /// </summary>
        private ConfigModule GetConfigModule(Type pluginType, PluginInfo pluginInfo)
        {
            var configModule = _configuration.Module(pluginType.FullName);
            if (configModule == null)
            {
                configModule = new ConfigModule(pluginType.FullName, $"Settings of the plugin {pluginInfo.PluginName}");
                _configuration.AddItem(configModule);
                _configuration.Commit();
            }

            return configModule;
        }
    }
}
