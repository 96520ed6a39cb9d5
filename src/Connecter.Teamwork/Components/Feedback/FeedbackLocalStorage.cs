/*
 * Keeps per-target feedback state, including draft comments, as JSON files in a component data
 * folder. A registry file in the same folder maps each feedback target to the randomly named file
 * that holds its state. The part is shared, and each public operation runs under one async lock,
 * so registry reads, registry writes and state-file access do not interleave. A read looks the
 * target up in the registry; a save adds an entry when none exists and deletes the file when the
 * state has no changes. Errors are logged and turned into empty or false results instead of being
 * thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Feedback
{
    [Export(typeof(IFeedbackLocalStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FeedbackLocalStorage : IFeedbackLocalStorage
    {
        #region Constants

        private const string ComponentName = "Feedback";
        private const string LocalStorageFolderName = "LocalStorage";
        private const string LocalStorageRegistryFileName = "LocalStorageRegistry.json";

        #endregion

        #region Private fields

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// Resolves to the components data directory plus Feedback/LocalStorage; the registry and
        /// every state file sit directly in this folder.
        /// </summary>
        private readonly DirectoryPath mStorageDirectoryPath;
        private readonly FilePath mLocalStorageRegistryFilePath;
        /// <summary>
        /// Also guards the reset started from the constructor, and it is held across the whole
        /// read-modify-write of the registry inside SaveStateAsync.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();

        #endregion

        #region Constructor

        [ImportingConstructor]
        public FeedbackLocalStorage(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;

            mStorageDirectoryPath = mSettingsManager.ComponentsDataDirectory
                .GetChildDirectoryPath(ComponentName)
                .GetChildDirectoryPath(LocalStorageFolderName);

           mLocalStorageRegistryFilePath = mStorageDirectoryPath.GetFilePath(LocalStorageRegistryFileName);

            // Not awaited. The method deletes the whole folder, so any state files already there
            // are discarded and storage starts with an empty registry each time this part is
            // created.
            InitializeStorage();
        }

        #endregion

        #region IFeedbackLocalStorage

        public async Task<bool> HasSavedDraftCommentsAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    // Every top-level file except the registry counts as a state file, whether or
                    // not the registry still lists it.
                    foreach (var stateFilePath in mFileSystem.EnumerateFilePaths(mStorageDirectoryPath, System.IO.SearchOption.TopDirectoryOnly))
                    {
                        if (stateFilePath == mLocalStorageRegistryFilePath)
                            continue;

                        FeedbackSavedState state;
                        // A file that fails to deserialize is deleted by TryGetSavedStateFromFile
                        // and skipped; the first state holding any draft comment ends the scan
                        // with true.
                        if (TryGetSavedStateFromFile(stateFilePath, out state))
                        {
                            if (state.DraftComments.Any())
                                return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error while enumerating files");
                }
            }
            return false;
        }

        public async Task<FeedbackSavedState> GetSavedStateAsync(FeedbackTarget target)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    var entityFilePath = TryGetEntityFilePath(target);
                    // A target with no registry entry gives null here. A registered entry whose
                    // file was deleted by a save with no changes fails FileExists. Both cases fall
                    // through to an empty state.
                    if (entityFilePath.IsNotNullOrEmpty() && mFileSystem.FileExists(entityFilePath))
                    {
                        FeedbackSavedState state;
                        if (TryGetSavedStateFromFile(entityFilePath, out state))
                            return state;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while getting saved state");
                }
            }
            return FeedbackSavedState.Empty();
        }

        public async Task SaveStateAsync(FeedbackTarget target, FeedbackSavedState state)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    // The target is registered even when its file is then deleted, so later saves
                    // reuse the same entry and file name.
                    var entityFilePath = GetOrAddEntityFilePath(target);
                    if (state.HasAnyChanges())
                        mFileSystem.WriteDataToFile(entityFilePath, JSONSerializer.Instance.SerializeToBytes(state));
                    else
                        mFileSystem.DeleteFile(entityFilePath, false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while saving state");
                }
            }
        }

        #endregion

        #region Private methods

        private async void InitializeStorage()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    // Recreating the folder and writing a registry with no entries gives later
                    // ReadLocalStorage calls a registry file to parse.
                    mFileSystem.DeleteDirectory(mStorageDirectoryPath, false, false);

                    mFileSystem.CreateDirectoryIfNotExists(mStorageDirectoryPath);

                    SaveLocalStorage(new LocalStorage());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while initializing storage");
                }
            }
        }

        private FilePath TryGetEntityFilePath(FeedbackTarget target)
        {
            var localStorage = ReadLocalStorage();
            var storageEntry = localStorage.FindEntryForTarget(target);
            if (storageEntry != null)
                return GetEntryFilePath(storageEntry);
            return null;
        }

        private FilePath GetOrAddEntityFilePath(FeedbackTarget target)
        {
            var localStorage = ReadLocalStorage();
            var storageEntry = localStorage.FindEntryForTarget(target);
            if (storageEntry == null)
            {
                storageEntry = LocalStorageEntry.ForTarget(target);
                // The registry file is rewritten only when a new entry is added; an existing entry
                // leaves it unchanged.
                localStorage.Entries.Add(storageEntry);

                SaveLocalStorage(localStorage);
            }
            return GetEntryFilePath(storageEntry);
        }

        private bool TryGetSavedStateFromFile(FilePath entityFilePath, out FeedbackSavedState state)
        {
            // The read sits outside the try, so a read failure reaches the caller's handler; only
            // a deserialization failure deletes the file.
            var stateData = mFileSystem.ReadFileBytes(entityFilePath);
            try
            {
                state = JSONSerializer.Instance.DeserializeFromBytes<FeedbackSavedState>(stateData);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deserializing feedback state");
                mFileSystem.DeleteFile(entityFilePath, false);
            }
            state = null;
            return false;
        }

        private FilePath GetEntryFilePath(LocalStorageEntry entry)
        {
            return mStorageDirectoryPath.GetFilePath(entry.StorageEntryFileName);
        }

        private LocalStorage ReadLocalStorage()
        {
            // Read from disk on every lookup, so it reflects every earlier SaveLocalStorage.
            var localStorageJson = mFileSystem.ReadTextFromFile(mLocalStorageRegistryFilePath);
            return JSONSerializer.Instance.DeserializeFromString<LocalStorage>(localStorageJson);
        }

        private void SaveLocalStorage(LocalStorage localStorage)
        {
            mFileSystem.WriteDataToFile(mLocalStorageRegistryFilePath, JSONSerializer.Instance.SerializeToString(localStorage));
        }

        #endregion
    }
}
