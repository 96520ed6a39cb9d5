/*
 * Keeps the list of recorded add-in installations in the Revit settings provider and answers
 * queries on it. This shared MEF export reads and writes IRevitSettingsProvider.Installations
 * directly. The async queries run on the thread pool through Task.Run and return the settings
 * collection as it stands.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    [Export(typeof(IRevitAddInInstallationsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevitAddInInstallationsProvider : IRevitAddInInstallationsProvider
    {
        private readonly IRevitSettingsProvider mRevitSettingsProvider;

        public bool HasInstallations
        {
            get { return mRevitSettingsProvider.Installations.Any(); }
        }

        [ImportingConstructor]
        public RevitAddInInstallationsProvider(
            IFileSystem fileSystem,
            IRevitSettingsProvider revitSettingsProvider,
            IRevitAddInsFoldersLocator revitAddInsFoldersLocator)
        {
            mRevitSettingsProvider = revitSettingsProvider;
        }

        public Task<bool> HasInstallationsAsync()
        {
            return Task.Run(() => mRevitSettingsProvider.Installations.Any());
        }

        public Task<IEnumerable<RevitAddInInstallationInfo>> GetInstallationsAsync()
        {
            return Task.Run(async () =>
            {
                return mRevitSettingsProvider.Installations;
            });
        }

        /// <summary>
        /// The add-ins directory path serves as the key. The first entry with an equal path is
        /// removed before the new one is added, so recording an installation for a known folder
        /// replaces its entry instead of adding a second one.
        /// </summary>
        public void AddOrUpdateInstallation(RevitAddInInstallationInfo installationInfo)
        {
            IEnumerable<RevitAddInInstallationInfo> installations = mRevitSettingsProvider.Installations;
            RevitAddInInstallationInfo existingInstallation =
                installations.FirstOrDefault(i => installationInfo.RevitAddInsDirectoryPath == i.RevitAddInsDirectoryPath);
            if (existingInstallation != null)
            {
                mRevitSettingsProvider.RemoveInstallation(existingInstallation);
            }

            mRevitSettingsProvider.AddInstallation(installationInfo);
        }

        /// <summary>
        /// Matches on directory path only; version and version name are ignored.
        /// </summary>
        public async Task<bool> HasInstallationWithAsync(DirectoryPath revitAddInsDirectoryPath)
        {
            IEnumerable<RevitAddInInstallationInfo> installations = await GetInstallationsAsync().ConfigureAwait(false);
            return installations.Any(i => i.RevitAddInsDirectoryPath == revitAddInsDirectoryPath);
        }
    }
}
