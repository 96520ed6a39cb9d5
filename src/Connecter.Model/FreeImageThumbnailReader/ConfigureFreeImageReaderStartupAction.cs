using System;
using System.Threading.Tasks;

using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Model.FreeImageThumbnailReader
{
    /// <summary>
    /// NonShared gives each import its own instance, with its own settings wrapper. Not
    /// discoverable: ConfigureFreeImageThumbnailReaderStartupAction is the startup action that
    /// runs, and a second one would publish the initialized event again, without the version change.
    /// </summary>
    [Export(typeof(IStartupAction))]
    [PartNotDiscoverable]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ConfigureFreeImageReaderStartupAction : IStartupAction, IOrderable
    {
        private readonly FreeImageThumbnailReaderSettings mSettings;

        [ImportingConstructor]
        public ConfigureFreeImageReaderStartupAction(IComponentSettingsProvider componentSettingsProvider)
        {
            this.mSettings = new FreeImageThumbnailReaderSettings(componentSettingsProvider);
        }

        public async Task ExecuteAsync()
        {
            // The stored version must be read after Initialize and compared with the current one
            // before anything else runs.
            this.mSettings.Initialize();

            var oldVersion = this.mSettings.StoredVersion;
            var newVersion = this.mSettings.CurrentVersion;

            FreeImageThumbnailReaderVersionChange versionChange = null;
            if (oldVersion != newVersion)
            {
                // The new version is recorded before the event is published, so a later startup
                // reports no change even if publishing fails.
                this.mSettings.StoredVersion = newVersion;
                versionChange = new FreeImageThumbnailReaderVersionChange(oldVersion, newVersion);
            }

            // The event is always published. A null VersionChange means the version did not
            // change.
            await MessageBus.PublishEventAsync(new FreeImageThumbnailReaderInitialized(versionChange));
        }

        public double OrderingPriority
        {
            get
            {
                //needs to run as soon as possible;
                return Double.MinValue;
            }
        }
    }
}
