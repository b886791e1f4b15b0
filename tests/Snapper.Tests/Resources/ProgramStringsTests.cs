using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using ProgramResources = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;

namespace Snapper.Tests.Resources
{
    /// <summary>
    /// The program's strings as its callers read them: the resources project's designer (linked) over
    /// its resx (embedded under the designer's name). The keys are taken from the sources of the
    /// program, the GUI components and the plug-in.
    /// </summary>
    public class ProgramStringsTests
    {
        private const string Program = "Solsaren.Jalvatra.Snapper";

        // The program reaches the resources class as Resources.Properties.Resources, Properties.Resources
        // (alias), Resourses (alias) or Resources (alias or using inside the namespace); the others only
        // through the full name, their own Properties.Resources being their own strings.
        private static readonly Regex PropertyInProgram = new Regex(
            @"(?<![\w.])(?:(?:global::)?(?:Solsaren\.Jalvatra\.)?(?:Snapper\.)?Resources\.Properties\.Resources|Properties\.Resources|Resourses|Resources)\.(\w+)");
        private static readonly Regex PropertyQualified = new Regex(
            @"Solsaren\.Jalvatra\.Snapper\.Resources\.Properties\.Resources\.(\w+)");

        // Keys passed as literals: to the ResourceManager, to the resources project's wrappers
        // GetResource (not ResourceService's, which reads the GUI components') and GetHeader, to CreateTab and as a reason-code title.
        private static readonly Regex Literal = new Regex(
            @"(?<!ResourceService\.)\b(?:GetString|GetResource|GetHeader)\(\s*""([^""]+)""" +
            @"|\bCreateTab\([^,()]+,\s*""([^""]+)""\)" +
            @"|\bnew AgentOptionViewModel\([^,()]+,\s*""([^""]+)""\)");

        [Fact]
        public void EveryKeyTheCallersNameResolvesAndEveryFormattedKeyTakesItsArguments()
        {
            var sources = ReadSources();
            var properties = typeof(ProgramResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .ToDictionary(p => p.Name);
            var failures = new List<string>();

            // By property: through the designer's getter.
            var propertyNames = sources
                .SelectMany(s => (s.Part == Program ? PropertyInProgram : PropertyQualified).Matches(s.Text))
                .Select(m => m.Groups[1].Value)
                .Where(properties.ContainsKey)
                .Distinct()
                .ToList();
            foreach (var name in propertyNames)
            {
                if (string.IsNullOrWhiteSpace((string)properties[name].GetValue(null)))
                {
                    failures.Add($"property {name} is empty");
                }
            }

            // By literal key: through the designer's ResourceManager.
            var literalKeys = sources
                .Where(s => s.Part == Program)
                .SelectMany(s => Literal.Matches(s.Text))
                .Select(m => m.Groups.Cast<Group>().Skip(1).First(g => g.Success).Value)
                .Distinct()
                .ToList();
            foreach (var key in literalKeys)
            {
                if (string.IsNullOrWhiteSpace(ProgramResources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture)))
                {
                    failures.Add($"key \"{key}\" does not resolve");
                }
            }

            // Formatted: each string.Format over a program string, with as many arguments as the caller
            // passes; every argument must show in the text.
            var formatted = 0;
            foreach (var source in sources.Where(s => s.Part == Program))
            {
                foreach (var arguments in FormatCalls(source.Text))
                {
                    var format = arguments[0];
                    var property = Regex.Match(format, "^" + PropertyInProgram + "$");
                    var literal = Regex.Match(format, @"^[\w.:]*\.GetString\(\s*""([^""]+)""");
                    string text;
                    if (literal.Success)
                    {
                        text = ProgramResources.ResourceManager.GetString(literal.Groups[1].Value, CultureInfo.CurrentUICulture);
                    }
                    else if (property.Success && properties.ContainsKey(property.Groups[1].Value))
                    {
                        text = (string)properties[property.Groups[1].Value].GetValue(null);
                    }
                    else
                    {
                        continue;
                    }

                    formatted++;
                    var values = Enumerable.Range(0, arguments.Count - 1).Select(i => (object)$"<argument {i}>").ToArray();
                    if (string.IsNullOrEmpty(text))
                    {
                        failures.Add($"{format} is empty");
                        continue;
                    }

                    try
                    {
                        var result = string.Format(text, values);
                        foreach (var value in values.Where(v => !result.Contains((string)v)))
                        {
                            failures.Add($"{format} does not show {value}");
                        }
                    }
                    catch (FormatException)
                    {
                        failures.Add($"{format} does not take {values.Length} argument(s)");
                    }
                }
            }

            Assert.True(propertyNames.Count > 0 && literalKeys.Count > 0 && formatted > 0, "no callers found in the sources");
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }

        private static List<(string Part, string Text)> ReadSources()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (root != null && !File.Exists(Path.Combine(root.FullName, "Snapper.slnx")))
            {
                root = root.Parent;
            }

            Assert.NotNull(root);
            return new[] { Program, "Solsaren.Jalvatra.Client.GUI.Components", "Solsaren.Jalvatra.Plugin.TeamsPresence" }
                .SelectMany(part => Directory.GetFiles(Path.Combine(root.FullName, part, "src"), "*.cs", SearchOption.AllDirectories)
                    .Where(f => !f.EndsWith(".Designer.cs", StringComparison.Ordinal))
                    .Select(f => (part, File.ReadAllText(f))))
                .ToList();
        }

        /// <summary>The argument lists of the string.Format calls in a source, split at the top-level commas.</summary>
        private static IEnumerable<List<string>> FormatCalls(string text)
        {
            foreach (Match call in Regex.Matches(text, @"\b[Ss]tring\.Format\("))
            {
                var arguments = new List<string>();
                var depth = 0;
                var start = call.Index + call.Length;
                for (var i = start; i < text.Length; i++)
                {
                    var c = text[i];
                    if (c == '"' || c == '\'')
                    {
                        // Skip a string or char literal.
                        var end = i + 1;
                        while (end < text.Length && text[end] != c)
                        {
                            end += text[end] == '\\' ? 2 : 1;
                        }

                        i = end;
                    }
                    else if (c == '(' || c == '[' || c == '{')
                    {
                        depth++;
                    }
                    else if ((c == ')' || c == ']' || c == '}') && depth > 0)
                    {
                        depth--;
                    }
                    else if ((c == ',' || c == ')') && depth == 0)
                    {
                        arguments.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                        if (c == ')')
                        {
                            break;
                        }
                    }
                }

                yield return arguments;
            }
        }
    }
}
