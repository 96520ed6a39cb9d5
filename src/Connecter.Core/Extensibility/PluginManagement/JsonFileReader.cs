/*
 * Reads a JSON file line by line and rewrites each line that holds a known property, so that a
 * loosely written manifest or config becomes text a JSON parser can read. Known keys are
 * re-emitted as "name":value, with missing quotes added to string values and quotes stripped from
 * bool values. Other lines pass through trimmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Connecter.Extensibility.PluginManagement
{
    internal static class JsonFileReader
    {
        /// <summary>
        /// Maps each known property name to the type its value should have, and lookups ignore
        /// case.
        /// </summary>
        private static Dictionary<string, Type> PropertyTypes;

        static JsonFileReader()
        {
            PropertyTypes = new Dictionary<string,Type>(StringComparer.OrdinalIgnoreCase)
            {
                { "SdkVersion", typeof(string) },
                { "TargetSdkVersion", typeof(string) },
				{ "Name", typeof(string) },
				{ "Guid", typeof(string) },
				{ "Version", typeof(string) },
				{ "Author", typeof(string) },
				{ "AuthorWebSite", typeof(string) }, 
				{ "AssemblyPath", typeof(string) }, // relative path
				{ "Description", typeof(string) } , // optional
				{ "IsEnabled", typeof(bool) }
            };
        }

        public static string GetJsonFileContent(string filePath)
        {
            StringBuilder content = new StringBuilder();

            using (var reader = new StreamReader(filePath))
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine().Trim(' ', '\t', '\n');

                    string lineResult = line;

                    if (line.IndexOf('"') > -1)
                    {
                        // Splits on every colon, so a value that holds a colon, such as a URL,
                        // gives more than two parts and the line is left unchanged.
                        var kvp = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (kvp.Length == 2)
                        {
                            string name = kvp[0].Trim(new char[] { '"' }).Replace(" ", string.Empty);
                            string value = kvp[1].Trim(new char[] { ',', ' ' });

                            Type propertyType = null;
                            if (PropertyTypes.TryGetValue(name, out propertyType))
                            {
                                int start = value.IndexOf('"');
                                int end = value.IndexOf('"');

                                if (propertyType == typeof(string))
                                {
                                    if (start < 0)
                                    {
                                        value = '"' + value;
                                    }
                                    if (end < 0)
                                    {
                                        value += '"';
                                    }
                                }
                                else if (propertyType == typeof(bool))
                                {
                                    value = value.Trim('"');
                                }

                                // Example: the line "IsEnabled": "true", splits into "IsEnabled"
                                // and "true", and the line is written as "IsEnabled":true, ending
                                // with a trailing comma.
                                lineResult = string.Format(@"""{0}"":{1},", name, value);
                            }
                        }
                    }

                    // Lines are appended with no separator, so the returned text is a single line.
                    content.Append(lineResult);
                }
            }

            return content.ToString();
        }
    }
}
