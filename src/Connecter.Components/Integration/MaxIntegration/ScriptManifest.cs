/*
 * Reads and writes the script manifest as indented UTF-8 JSON through a private data class whose
 * only field is the version as a string. The version is converted with VersionInfo.ToString on
 * write and VersionInfo.FromString on read.
 */
using sybelio.Diagnostics;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class ScriptManifestSerializer
    {
        public static ScriptManifest FromFile(FilePath filePath)
        {
            // Reads the whole file as text in one call. A missing file or malformed JSON is not
            // caught here.
            return JsonConvert.DeserializeObject<ScriptManifestData>(File.ReadAllText(filePath.FullPath)).ToManifest();
        }

        public static byte[] SerializeToBytes(ScriptManifest manifest)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ScriptManifestData.FromManifest(manifest), Formatting.Indented));
        }

        /// <summary>
        /// Keeps the JSON shape to a single Version string, for example {"Version": "1.2.0"} when
        /// the version's ToString yields 1.2.0.
        /// </summary>
        private class ScriptManifestData
        {
            public static ScriptManifestData FromManifest(ScriptManifest manifest)
            {
                return new ScriptManifestData
                {
                    Version = manifest.Version.ToString()
                };
            }

            public string Version { get; set; }

            public ScriptManifest ToManifest()
            {
                return new ScriptManifest(VersionInfo.FromString(this.Version));
            }
        }
    }

    internal class ScriptManifest
    {
        public VersionInfo Version { get; set; }

        public ScriptManifest()
        { }

        public ScriptManifest(VersionInfo version)
        {
            this.Version = version;
        }
    }
}
