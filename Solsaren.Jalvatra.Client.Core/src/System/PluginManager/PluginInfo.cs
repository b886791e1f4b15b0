using System;
using System.Linq;
using System.Reflection;

namespace Solsaren.Jalvatra.Client.Core.System.PluginManager
{
    /// <summary>
    /// What a plug-in's assembly says of it: its title (else its name), its version, its company,
    /// its authors (the "Authors" metadata its build writes) and its description. What the assembly
    /// leaves out is empty.
    /// </summary>
    public class PluginInfo
    {
        internal PluginInfo(Assembly assembly)
        {
            var assemblyName = assembly.GetName();

            PluginName = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assemblyName.Name;
            VendorVersion = assemblyName.Version;
            Vendor = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            Author = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(metadata => metadata.Key == "Authors")?.Value ?? string.Empty;
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;
        }

        public string PluginName { get; }

        public Version VendorVersion { get; }

        public string Vendor { get; }

        public string Author { get; }

        public string Description { get; }
    }
}
