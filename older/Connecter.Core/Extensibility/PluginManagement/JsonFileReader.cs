/*
 * Turns a loosely written JSON file into one string for Json.NET to parse, as
 * PluginManifest.LoadFromFile and PluginsConfig.LoadFromFile do. Each trimmed line that holds a
 * quote and exactly one colon counts as a property. If its name is in PropertyTypes, the line is
 * rewritten as "name":value, with string values quoted and bool values unquoted. Other lines pass
 * through as they are, and all lines are joined with no separator.
 */
namespace Connecter.Extensibility.PluginManagement
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads JSON files that were not necessarily created using <see cref="Newtonsoft.Json.JsonConvert"/>,
    /// normalizing the values of known properties.
    /// </summary>
    internal static class JsonFileReader
    {
        /// <summary>
        /// Maps known property names to the type their value is forced to; lookups ignore case, so
        /// "isenabled" matches as well.
        /// </summary>
        private static readonly Dictionary<string, Type> PropertyTypes;

        static JsonFileReader()
        {
            PropertyTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
                {
                    { "SdkVersion", typeof(string) },
                    { "TargetSdkVersion", typeof(string) },
                    { "Name", typeof(string) },
                    { "Guid", typeof(string) },
                    { "Version", typeof(string) },
                    { "Author", typeof(string) },
                    { "AuthorWebSite", typeof(string) },
                    { "AssemblyPath", typeof(string) },
                    { "Description", typeof(string) },
                    { "IsEnabled", typeof(bool) }
                };
        }

        // Reads file content into a single string, normalizing each known property line.
        public static string GetJsonFileContent(string filePath)
        {
            var sb = new StringBuilder();
            using (StreamReader reader = new StreamReader(filePath))
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine().Trim(' ', '\t', '\n');
                    string content = line;
                    int index = line.IndexOf('"');
                    if (index > -1)
                    {
                        // A value that itself contains a colon gives more than two parts, so such
                        // a line is kept unchanged.
                        string[] parts = line.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            string propName = parts[0].Trim('"').Replace(" ", string.Empty);
                            string value = parts[1].Trim(',', ' ');
                            Type propType = null;
                            if (PropertyTypes.TryGetValue(propName, out propType))
                            {
                                int quoteStart = value.IndexOf('"');
                                int quoteEnd = value.IndexOf('"');
                                if (propType == typeof (string))
                                {
                                    // Unquoted string values get quotes, so "Name": Foo, becomes
                                    // "Name":"Foo",.
                                    if (quoteStart < 0) value = "\"" + value;
                                    if (quoteEnd < 0) value += "\"";
                                }
                                else if (propType == typeof (bool))
                                {
                                    // Quoted booleans lose their quotes, so "IsEnabled": "true"
                                    // becomes "IsEnabled":true,.
                                    value = value.Trim('"');
                                }
                                // The rewritten line always ends in a comma, and the name keeps
                                // the spelling found in the file.
                                content = string.Format("\"{0}\":{1},", propName, value);
                            }
                        }
                    }
                    sb.Append(content);
                }
            }
            return sb.ToString();
        }
    }
}
