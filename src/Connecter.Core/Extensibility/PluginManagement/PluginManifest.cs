/*
 * Describes a plugin as read from its manifest file. LoadFromFile repairs the file's JSON through
 * JsonFileReader, deserializes it, replaces Name with the file name and writes the result back
 * indented, so loading a manifest also normalizes it on disk.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Connecter.Extensibility.PluginManagement
{
    internal class PluginManifest
    {
        public static PluginManifest LoadFromFile(string fileFullPath)
        {
            var manifest = JsonConvert.DeserializeObject<PluginManifest>(JsonFileReader.GetJsonFileContent(fileFullPath));
            var name = Path.GetFileNameWithoutExtension(fileFullPath);
            // Example: Foo.manifest yields the Name Foo, whatever name the file held.
            manifest.Name = name; // Override name with file name

            // Writing back needs write access to the file, and a failure here throws out of the
            // load.
            File.WriteAllText(fileFullPath, JsonConvert.SerializeObject(manifest, Formatting.Indented));

            return manifest;
        }

        public string Name
        {
            get;
            set;
        }

        public string Guid
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string TargetSdkVersion
        {
            get;
            set;
        }

        public string Author
        {
            get;
            set;
        }

        public string AuthorWebsite
        {
            get;
            set;
        }

        public string AssemblyPath
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
