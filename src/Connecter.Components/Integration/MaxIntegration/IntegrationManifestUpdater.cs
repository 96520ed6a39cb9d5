/*
 * Rewrites the integration manifest file with a new version and announces the change on the
 * message bus.
 */
using System;
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class IntegrationManifestUpdater
    {
        private readonly IFileSystem mFileSystem;

        public IntegrationManifestUpdater(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public void Update(Connecter.VersionInfo integrationVersion)
        {
            try
            {
                var manifest = new PluginManifest(integrationVersion);

                // The old manifest is removed before the new one is serialized. The event is
                // published only after the write succeeds, and any exception is logged rather than
                // thrown to the caller.
                mFileSystem.DeleteFile(MaxIntegrationSettings.IntegrationManifestFilePath, false);
                PluginManifestSerializer.SerializeToFile(mFileSystem, MaxIntegrationSettings.IntegrationManifestFilePath, manifest);

                MessageBus.PublishEventAsync(new MaxIntegrationVersionUpdated(integrationVersion));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating integration manifest");
            }
        }
    }
}
