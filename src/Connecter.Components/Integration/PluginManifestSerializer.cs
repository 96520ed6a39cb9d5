/*
 * Converts plugin manifests to and from JSON through the shared JSONSerializer instance. Every
 * file and stream entry point reads the whole text first and hands it to DeserializeFromString,
 * while writing goes through SerializeToBytes. The non-generic overloads in the PluginManifest
 * region fix the type to PluginManifest and delegate to the generic ones.
 */
using Connecter.IO;
using sybelio.IO;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    internal static class PluginManifestSerializer
    {
        public static void SerializeToFile<TManifest>(IFileSystem fileSystem, FilePath manifestFilePath,
            TManifest pluginManifest)
        {
            byte[] pluginManifestData = SerializeToBytes(pluginManifest);
            fileSystem.WriteDataToFile(manifestFilePath, pluginManifestData);
        }

        public static TManifest DeserializeFromFile<TManifest>(IFileSystem fileSystem, FilePath manifestFilePath)
        {
            // The stream is disposed both by the StreamReader in DeserializeFromStream and by this
            // using block.
            using (Stream manifestFileStream = fileSystem.OpenFileStreamForReading(manifestFilePath))
            {
                return DeserializeFromStream<TManifest>(manifestFileStream);
            }
        }

        public static TManifest DeserializeFromStream<TManifest>(Stream manifestStream)
        {
            // Disposing the StreamReader also closes manifestStream, so callers cannot reuse the
            // stream afterwards.
            using (var reader = new StreamReader(manifestStream))
            {
                // Reads the full text before parsing; StreamReader decodes as UTF-8 unless a byte
                // order mark indicates otherwise.
                string manifestData = reader.ReadToEnd();
                return DeserializeFromString<TManifest>(manifestData);
            }
        }

        public static async Task<TManifest> DeserializeFromStreamAsync<TManifest>(Stream manifestStream)
        {
            using (var reader = new StreamReader(manifestStream))
            {
                // ConfigureAwait(false) lets parsing continue on any thread instead of the
                // caller's context.
                string manifestData = await reader.ReadToEndAsync().ConfigureAwait(false);
                return DeserializeFromString<TManifest>(manifestData);
            }
        }

        public static TManifest DeserializeFromString<TManifest>(string manifestText)
        {
            return JSONSerializer.Instance.DeserializeFromString<TManifest>(manifestText);
        }

        #region PluginManifest

        public static PluginManifest DeserializeFromFile(IFileSystem fileSystem, FilePath manifestFilePath)
        {
            using (Stream manifestStream = fileSystem.OpenFileStreamForReading(manifestFilePath))
            {
                return DeserializeFromStream(manifestStream);
            }
        }

        public static PluginManifest DeserializeFromStream(Stream manifestStream)
        {
            return DeserializeFromStream<PluginManifest>(manifestStream);
        }

        public static async Task<PluginManifest> DeserializeFromFileAsync(IFileSystem fileSystem,
            FilePath manifestFilePath)
        {
            // The file stream stays open across the await and is disposed only after the manifest
            // has been parsed.
            using (Stream manifestStream = fileSystem.OpenFileStreamForReading(manifestFilePath))
            {
                return await DeserializeFromStreamAsync(manifestStream).ConfigureAwait(false);
            }
        }

        public static Task<PluginManifest> DeserializeFromStreamAsync(Stream manifestStream)
        {
            return DeserializeFromStreamAsync<PluginManifest>(manifestStream);
        }

        #endregion

        public static byte[] SerializeToBytes<TManifest>(TManifest pluginManifest)
        {
            return JSONSerializer.Instance.SerializeToBytes(pluginManifest);
        }
    }
}
