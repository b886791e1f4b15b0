using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Snapper.Tests.Configuration;
using Snapper.Tests.Core;
using Solsaren.Jalvatra.Client.Core.System.PluginManager;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Configuration.Migrations;
using Xunit;
using LoadedPlugin = Solsaren.Jalvatra.Client.Core.Generic.Plugin.Plugin;
using ProgramCore = Solsaren.Jalvatra.Client.Core.Core;

namespace Snapper.Tests.Plugins
{
    /// <summary>
    /// The plug-in manager as App starts it (App.Initialize → IPlugin.LoadAll), over a plug-in
    /// folder of its own holding the test plug-in assembly (Snapper.Tests.Plugin) and a file that is
    /// no assembly.
    /// </summary>
    public class PluginManagerTests
    {
        private const string PluginClass = "Snapper.Tests.Plugin.RecordingPlugin";

        [Fact]
        public void Each_plugin_of_the_folder_is_initialised_with_its_module_and_the_contact_centres_and_announced_and_a_file_that_is_no_assembly_is_skipped()
        {
            using var configFolder = new TempFolder();
            using var pluginFolder = new TempFolder();
            var configFile = configFolder.File("config.xml");

            // A configuration on file, loaded as App loads it: LoadConfiguration puts the one read
            // from file in the place of the one Initialize returned.
            var firstStart = new ConfigurationService();
            firstStart.Initialize(configFile, new SnapperMigration());
            firstStart.SaveConfiguration();
            var configurationService = new ConfigurationService();
            configurationService.Initialize(configFile, new SnapperMigration());
            configurationService.LoadConfiguration();

            var calls = new List<string>();
            var core = new ProgramCore();
            var north = new FakeUccManager("North", calls);
            core.AddUccManager(north);

            // Sorted by name, the file that is no assembly comes first.
            File.WriteAllText(pluginFolder.File("Notes.dll"), "not an assembly");
            File.WriteAllText(pluginFolder.File("readme.txt"), "not a dll");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Snapper.Tests.Plugin.dll"), pluginFolder.File("Snapper.Tests.Plugin.dll"));

            var pluginManager = new PluginManager(core, configurationService.Configuration, pluginFolder.Path);
            var loaded = new List<LoadedPlugin>();
            pluginManager.PluginLoaded += (sender, e) => loaded.Add(e.Plugin);

            pluginManager.LoadAll();

            var plugin = Assert.Single(loaded);
            Assert.Same(plugin, Assert.Single(pluginManager.Plugins));
            Assert.Equal(PluginClass, plugin.SolsarenClientPlugin.GetType().FullName);
            Assert.Equal("Recording test plugin", plugin.PluginInfo.PluginName);
            Assert.Equal(new Version(2, 3, 4, 0), plugin.PluginInfo.VendorVersion);
            Assert.Equal("Snapper tests", plugin.PluginInfo.Vendor);
            Assert.Equal("The plug-in tests", plugin.PluginInfo.Author);
            Assert.Equal("Keeps in its configuration module what the program hands it.", plugin.PluginInfo.Description);

            core.AddUccManager(new FakeUccManager("South", calls));
            core.RemoveUccManager(north);

            // What the plug-in committed in its own module was saved with the configuration.
            var nextStart = new ConfigurationService();
            nextStart.Initialize(configFile, new SnapperMigration());
            nextStart.LoadConfiguration();
            var module = nextStart.Configuration.Module(PluginClass);
            Assert.NotNull(module);
            Assert.Equal("North", module.Value("UccManagers").Value);
            Assert.Equal("South", module.Value("Added").Value);
            Assert.Equal("North", module.Value("Removed").Value);
        }
    }
}
