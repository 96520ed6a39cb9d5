/*
 * Builds a Rhino plugin package file at the target path and adds a config entry to it. RunAsync
 * first deletes any file already at that path. It then writes the supplied package bytes there,
 * and finally reopens the file as a zip archive in update mode to add a JSON config entry. That
 * entry holds three paths taken from the integration settings. The steps must run in this order,
 * and the package bytes must already form a valid zip, because ZipFile.Open in update mode reads
 * the file just written.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using sybelio.IO;
using Connecter.Integration;

namespace Connecter.Model.Components.Rhino
{
    internal class GenerateRhiAction
    {
        private readonly IFileSystem                mFileSystem;
        private readonly IIntegrationSettings       mIntegrationSettings;
        private readonly GenerateRhiActionParams    mParams;

        public GenerateRhiAction(IFileSystem                fileSystem,
                                 IIntegrationSettings       integrationSettings,
                                 GenerateRhiActionParams    prms)
        {
            mFileSystem                 = fileSystem;
            mIntegrationSettings        = integrationSettings;
            mParams                     = prms;
        }

        public async Task RunAsync()
        {
            // Delete existing package
            await mFileSystem.DeleteFileAsync(mParams.RhiFilePath, false).ConfigureAwait(false);

            // Write package to file
            await mFileSystem.WriteDataToFileAsync(mParams.RhiFilePath, mParams.PluginPackageBytes).ConfigureAwait(false);

            // Add config for rhino plugin.
            await AddConfigToArchiveAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// CreateEntry adds a new entry and does not replace one of the same name, so the package
        /// bytes should not already contain this config entry.
        /// </summary>
        private async Task AddConfigToArchiveAsync()
        {
            var connecterConfigFile = CreateConfig();

            // Open archive.
            using(var archive = ZipFile.Open(mParams.RhiFilePath.FullPath, ZipArchiveMode.Update))
            {
                // Create entry file.
                var configFileEntry = archive.CreateEntry("connecterConfig.json");

                // Write data to entry file.
                using (var stream = configFileEntry.Open())
                {
                    var data = JSONSerializer.Instance.SerializeToBytes(connecterConfigFile);

                    // The entry stream is closed before the archive, which is when the updated
                    // archive is written back to disk.
                    await stream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The three full paths are passed in this order: buffer directory, tags file, then root
        /// folders file.
        /// </summary>
        private RhinoPluginConfig CreateConfig()
        {
            return new RhinoPluginConfig(mIntegrationSettings.IntegrationBufferDirectory.FullPath,
                                         mIntegrationSettings.TagsFilePath.FullPath,
                                         mIntegrationSettings.RootFoldersFilePath.FullPath);
        }
    }
}
