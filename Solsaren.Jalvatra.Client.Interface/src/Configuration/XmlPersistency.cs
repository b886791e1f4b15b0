/*
 * Converts a Configuration tree to and from an XML file. Reading loads the file asynchronously and
 * checks the root and every top-level element. It builds one ConfigModule per Module element,
 * optionally filtered by name, fills each through the recursive ReadItems, and then marks the
 * whole result committed. Writing builds the document in memory through the recursive Write and
 * then replaces the file. Structural problems surface as InvalidDataException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Solsaren.Jalvatra.Configuration
{
    /// <summary>
    /// Reads and writes a configuration as XML:
    /// <code>
    /// &lt;Configuration&gt;
    ///   &lt;Module Name="General" Version="8.3.0.0"&gt;
    ///     &lt;Value Name="Language" Value="" Default="" Description="..." Mandatory="True" Enabled="True" Visible="True" /&gt;
    ///     &lt;Group Name="..."&gt; values and groups &lt;/Group&gt;
    ///   &lt;/Module&gt;
    /// &lt;/Configuration&gt;
    /// </code>
    /// An attribute that is left out stands for null, so a value that was never set stays unset.
    /// </summary>
    public class XmlPersistency
    {
        /// <summary>
        /// These names are matched as XName values with no namespace and exact letter case, so an
        /// element named "module", or a Module element in a namespace, is rejected as unexpected.
        /// </summary>
        private const string ConfigurationElement = "Configuration";
        private const string ModuleElement = "Module";
        private const string GroupElement = "Group";
        private const string ValueElement = "Value";

        /// <param name="fileLocation">The file to read.</param>
        /// <param name="moduleName">Reads only the module of this name; empty reads every module.</param>
        /// <exception cref="InvalidDataException">The file is not a configuration.</exception>
        public async Task<Configuration> ReadConfigurationAsync(string fileLocation, string moduleName)
        {
            XDocument document;
            // The stream is opened for asynchronous I/O and shares read access. It is disposed as
            // soon as the XML is in memory, which releases the file before the tree is built.
            await using (var stream = new FileStream(fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                // LoadOptions.None drops insignificant whitespace and keeps no line info, and
                // CancellationToken.None makes the load uncancellable.
                document = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
            }

            // An empty document gives a null Root; null is not equal to the element name, so it
            // throws here as well.
            if (document.Root?.Name != ConfigurationElement)
            {
                throw new InvalidDataException($"{fileLocation} has no {ConfigurationElement} element.");
            }

            var configuration = new Configuration();
            foreach (var element in document.Root.Elements())
            {
                if (element.Name != ModuleElement)
                {
                    throw new InvalidDataException($"Unexpected element {element.Name} in {fileLocation}.");
                }

                // The name is read before filtering, so a Module element without a Name throws
                // even when a different module was asked for.
                var name = RequiredName(element);
                // Filtering ignores letter case; for example, moduleName "general" keeps a module
                // written as "General".
                if (!string.IsNullOrEmpty(moduleName) && !string.Equals(name, moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Version.Parse throws on a malformed string. A two-part "8.3" parses with Build
                // and Revision -1, which ConfigMigrator's Normalize treats as 8.3.0.0.
                var version = (string)element.Attribute("Version");
                var module = new ConfigModule(name, (string)element.Attribute("Description"))
                {
                    Version = version == null ? null : Version.Parse(version)
                };
                ReadItems(element, module);
                configuration.ConfigurableItems.Add(module);
            }

            // Marks every module, group and value as committed, so a freshly read file has no
            // pending changes and a Rollback returns to the file's contents.
            configuration.AcceptChanges();
            return configuration;
        }

        public async Task WriteConfigurationAsync(Configuration configuration, string fileLocation)
        {
            // XElement skips null content, and Attribute returns null for a null string, so a null
            // Description, Version or value attribute is simply left out.
            var document = new XDocument(
                new XDeclaration("1.0", "utf-8", null),
                new XElement(ConfigurationElement,
                    configuration.Modules().Select(module => new XElement(ModuleElement,
                        new XAttribute("Name", module.Name),
                        Attribute("Description", module.Description),
                        Attribute("Version", module.Version?.ToString()),
                        module.ConfigurableItems.Select(Write)))));

            // FileMode.Create replaces any existing file, and FileShare.None keeps other readers
            // out until the stream is disposed.
            await using var stream = new FileStream(fileLocation, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
            await document.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
        }

        private static void ReadItems(XElement element, ConfigurableGroup group)
        {
            foreach (var child in element.Elements())
            {
                // Children are handled in document order, so the group's item order matches the
                // file, and that order is what CommitPending compares with SequenceEqual.
                if (child.Name == GroupElement)
                {
                    // Groups nest to any depth, and each child group is filled before it is added
                    // to its parent.
                    var childGroup = new ConfigurableGroup(RequiredName(child), (string)child.Attribute("Description"));
                    ReadItems(child, childGroup);
                    group.ConfigurableItems.Add(childGroup);
                }
                else if (child.Name == ValueElement)
                {
                    // Missing flags fall back to Mandatory false, Enabled true and Visible true;
                    // text the bool? cast cannot convert makes it throw.
                    group.ConfigurableItems.Add(new ConfigurableValue(
                        RequiredName(child),
                        (string)child.Attribute("Description"),
                        ((bool?)child.Attribute("Mandatory")) ?? false,
                        (string)child.Attribute("Default"),
                        ((bool?)child.Attribute("Enabled")) ?? true,
                        ((bool?)child.Attribute("Visible")) ?? true)
                    {
                        // The constructor copies the default into Value, so this initializer must
                        // overwrite it. A missing Value attribute therefore reads back as null,
                        // not as the default.
                        Value = (string)child.Attribute("Value")
                    });
                }
                else
                {
                    // Any element other than Group or Value inside a module or group stops the
                    // whole read.
                    throw new InvalidDataException($"Unexpected element {child.Name} in {group.Name}.");
                }
            }
        }

        private static XElement Write(ConfigurableItem item)
        {
            if (item is ConfigurableGroup group)
            {
                return new XElement(GroupElement,
                    new XAttribute("Name", group.Name),
                    Attribute("Description", group.Description),
                    group.ConfigurableItems.Select(Write));
            }

            // Every item that is not a group is cast to ConfigurableValue; any other
            // ConfigurableItem type makes the cast throw InvalidCastException.
            var value = (ConfigurableValue)item;
            // Mandatory, Enabled and Visible are always written, while Value, Default and
            // Description are dropped when null, which keeps an unset Value null on the next read.
            return new XElement(ValueElement,
                new XAttribute("Name", value.Name),
                Attribute("Value", value.Value),
                Attribute("Default", value.DefaultValue),
                Attribute("Description", value.Description),
                new XAttribute("Mandatory", value.Mandatory),
                new XAttribute("Enabled", value.Enabled),
                new XAttribute("Visible", value.Visible));
        }

        private static XAttribute Attribute(string name, string value)
        {
            // Returning null lets callers pass the result straight into XElement content, where
            // nulls are ignored.
            return value == null ? null : new XAttribute(name, value);
        }

        private static string RequiredName(XElement element)
        {
            // A missing Name becomes an InvalidDataException that names the element kind, for
            // example "A Value element has no Name."
            return (string)element.Attribute("Name")
                   ?? throw new InvalidDataException($"A {element.Name} element has no Name.");
        }
    }
}
