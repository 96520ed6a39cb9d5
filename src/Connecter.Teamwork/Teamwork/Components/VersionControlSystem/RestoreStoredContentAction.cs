/*
 * Re-uploads stored version content that has gone missing for a set of items, as a background
 * task. The action runs only when a boolean shared setting of the active hosted workspace is on.
 * For each item it first asks the storage provider for the size of every version. Versions whose
 * lookup failed or reported zero bytes are collected. The local file is then hashed once with
 * SHA-256, and only collected versions whose hash equals that of the current file are stored again
 * from it. Errors are logged once at the top level and are silently skipped per version and per
 * item update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Composition;
using Connecter.Cryptography;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RestoreStoredContentAction
    {
        private const int IsEnableddSettingkey = 1;
        /// <summary>
        /// Passed as the section identifier when creating the shared settings provider for the
        /// workspace.
        /// </summary>
        private const string SectionID = "c60fdd06-fb93-43d0-968f-272d5f2dc013";
        private readonly IFileSystem mFileSystem;
        private readonly IStorageProvider mStorageProvider;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly RestoreStoredContentActionParams mParams;

        public RestoreStoredContentAction(
            IFileSystem fileSystem,
            IStorageProvider storageProvider,
            ITeamworkModuleState teamworkModuleState,
            RestoreStoredContentActionParams prms)
        {
            mFileSystem = fileSystem;
            mStorageProvider = storageProvider;
            mTeamworkModuleState = teamworkModuleState;
            mParams = prms;
        }

        public Task ExecuteAsync()
        {
            // The whole run goes to the thread pool, and the returned task finishes only after
            // every item has been processed in order.
            return Task.Run(async () =>
            {
                try
                {
                    var currentProvider = CompositionCore.Get<IHostedTeamworkSharedSettingsProviderFactory>();

                    var settingsProvider = currentProvider.CreateSettingsProvider(
                        (IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace,
                        SectionID);

                    // A missing setting reads as false, so the action does nothing until the
                    // setting is explicitly stored as true.
                    var isEnabled = settingsProvider.TryGetBoolValue(IsEnableddSettingkey, false);

                    if (!isEnabled)
                    {
                        return;
                    }

                    foreach (var item in mParams.Items)
                    {
                        await RunChecksAsync(item).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // All failures in settings lookup, and anything escaping an item, end here, so
                    // the returned task never faults.
                    Log.Error(ex, "Error while restoring stored content");
                }
            });
        }

        private async Task RunChecksAsync(IBaseItem item)
        {
            var versionsToUpdate = new List<IVersionDetails>();

            foreach (var version in item.Versions)
            {
                try
                {
                    // A failing check for one version is ignored, and the remaining versions of
                    // the same item are still checked.
                    await CheckVersionAsync(item, version, versionsToUpdate).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }

            // The local file is only opened when at least one version needs restoring.
            if (versionsToUpdate.Any())
            {
                try
                {
                    await UpdateVersionsAsync(item, versionsToUpdate).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A no-op progress sink, since the upload's progress reports are not used.
        /// </summary>
        private class DummyProgress : IProgress<StoreFileContentProgressData>
        {
            public void Report(StoreFileContentProgressData value)
            {
            }
        }

        private async Task CheckVersionAsync(IBaseItem item, IVersionDetails version, List<IVersionDetails> versionsToUpdate)
        {
            var result = await mStorageProvider.GetContentSizeAsync(
                item.Guid,
                version.Hash,
                version.StorageLocation).ConfigureAwait(false);

            // Example: sizes 0 and 1024 for two versions put only the first in the list, and a
            // failed lookup also adds its version.
            if (result.HasFailed || result.FileSize == 0)
            {
                versionsToUpdate.Add(version);
            }
        }

        private async Task UpdateVersionsAsync(IBaseItem item, IEnumerable<IVersionDetails> versionsToUpdate)
        {
            using (var currentFile = mFileSystem.OpenFileStreamForReading(item.FilePath))
            {
                var currentHash = HashGenerators.SHA256.GenerateHash(currentFile);
                // Hashing reads the stream to its end, so the position is rewound.
                currentFile.Position = 0;

                foreach (var version in versionsToUpdate)
                {
                    // Only content identical to the file on disk can be rebuilt from it. Example:
                    // of two flagged versions, only the one whose hash equals currentHash is
                    // uploaded.
                    if (version.Hash != currentHash)
                    {
                        continue;
                    }

                    var contentData = new ItemContentData(
                        item.Guid,
                        version.Hash,
                        ContentStoragePolicy.GetStorageOptions(item.Extension),
                        version.StorageLocation);

                    // Rewinds before every upload, because a previous store in this loop may have
                    // read the stream to its end.
                    currentFile.Position = 0;

                    await mStorageProvider.StoreContentAsync(
                        contentData,
                        currentFile,
                        new DummyProgress()).ConfigureAwait(false);
                }
            }
        }
    }
}
