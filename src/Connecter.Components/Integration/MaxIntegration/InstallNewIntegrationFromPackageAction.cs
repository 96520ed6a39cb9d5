/*
 * Installs an integration from a zip package that must contain the integration manifest file and
 * at least one nested .zip. ExecuteAsync does all archive reads inside one ReadAsArchive callback,
 * where it validates the package, parses the manifest and copies each nested zip into memory as a
 * name and bytes pair. If the package is invalid, it shows a popup and stops. Otherwise the
 * packages manager installs the pairs, and a success notification reports the manifest's version.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class InstallNewIntegrationFromPackageAction
    {
        #region Fields
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly MaxScriptPackagesManager mPackagesManager;
        private readonly InstallNewIntegrationFromPackageActionParams mParams;
        private FileName mIntegrationManifestFileName = MaxIntegrationSettings.IntegrationManifestFileName;
        #endregion

        public InstallNewIntegrationFromPackageAction(
            INotificationsQueue notificationsQueue,
            IPopupNotificationsQueue popupNotificationsQueue,
            MaxScriptPackagesManager packagesManager,
            InstallNewIntegrationFromPackageActionParams prms)
        {
            mNotificationsQueue = notificationsQueue;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mPackagesManager = packagesManager;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            var isPackageValid = false;
            var manifest = default(PluginManifest);
            var pairs = default(IEnumerable<PackageNamePackageBytesPair>);

            // This runs on the calling thread before any await, and manifest and pairs keep their
            // default values when validation fails.
            mParams.PackageBytes.ReadAsArchive((archive) =>
            {
                isPackageValid = IsPackageValid(archive);
                if (isPackageValid)
                {
                    manifest = ExtractIntegrationManifest(archive);
                    pairs = GetPackageNamePackageBytePairs(archive);
                }
            });

            if (isPackageValid == false)
            {
                mPopupNotificationsQueue.PushInvalidPackageNotification();
                return;
            }

            // This is reached only for a valid package, so manifest and pairs are both set.
            await mPackagesManager.InstallIntegrationAsync(manifest, pairs).ConfigureAwait(false);
            mNotificationsQueue.PushInstallMaxPluginSuccessfulNotification(manifest.Version);
        }

        private bool IsPackageValid(ZipArchive archive)
        {
            // Matching uses the entry Name, which is the file name without its folder, so a
            // manifest or a nested zip inside any folder of the archive counts.
            return archive.Entries.Any(e => mIntegrationManifestFileName.Equals(e.Name)) &&
                archive.Entries.Any(e => e.Name.HasExtension(FileExtensions.ZIP));
        }

        private PluginManifest ExtractIntegrationManifest(ZipArchive archive)
        {
            // The field checked during validation holds this same name, so a match exists and
            // First does not throw. When several entries share the name, the first one is used.
            var manifestEntry = archive.Entries.First(e => MaxIntegrationSettings.IntegrationManifestFileName.Equals(e.Name));

            using (var stream = manifestEntry.Open())
                return PluginManifestSerializer.DeserializeFromStream(stream);
        }

        private IEnumerable<PackageNamePackageBytesPair> GetPackageNamePackageBytePairs(ZipArchive archive)
        {
            var result = new List<PackageNamePackageBytesPair>();

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Each .zip entry becomes a pair named after its file name without the extension,
                // so scripts/Foo.zip gives Foo. Other entries are skipped.
                var scriptFileName = entry.Name.ToFileName();
                if (scriptFileName.Extension.IsZip())
                {
                    var data = default(byte[]);
                    using (var stream = entry.Open())
                        data = stream.GetData();

                    result.Add(new PackageNamePackageBytesPair(scriptFileName.NameWithoutExtension, data));
                }
            }

            return result;
        }
    }
}
