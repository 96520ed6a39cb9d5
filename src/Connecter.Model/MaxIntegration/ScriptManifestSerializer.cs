/*
 * Converts a ScriptManifest to and from indented UTF-8 JSON with Json.NET. It goes through a
 * private data class that stores Version as a string, so VersionInfo is written with ToString and
 * read back with FromString.
 */
using System.IO;
using System.Text;
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Model.MaxIntegration
{
	internal class ScriptManifestSerializer
	{
		private class ScriptManifestData
		{
			public static ScriptManifestData FromManifest(ScriptManifest manifest)
			{
				return new ScriptManifestData()
				{
					Version = manifest.Version.ToString()
				};
			}

			public string Version { get; set; }

			public ScriptManifest ToManifest()
			{
				return new ScriptManifest(VersionInfo.FromString(Version));
			}
		}

		public static ScriptManifest FromFile(FilePath filePath)
		{
			// Reads the file directly rather than through IFileSystem. A missing file or invalid
			// JSON throws to the caller.
			var jsonStr = File.ReadAllText(filePath.FullPath);
			var data = JsonConvert.DeserializeObject<ScriptManifestData>(jsonStr);
			return data.ToManifest();
		}

		public static byte[] SerializeToBytes(ScriptManifest manifest)
		{
			var data = ScriptManifestData.FromManifest(manifest);			
			var jsonStr = JsonConvert.SerializeObject(data, Formatting.Indented);
			return Encoding.UTF8.GetBytes(jsonStr);
		}
	}
}
