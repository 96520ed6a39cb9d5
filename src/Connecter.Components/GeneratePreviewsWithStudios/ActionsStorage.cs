/*
 * Keeps pending preview generation actions in an indented JSON file in the component's settings
 * directory, tied to the active workspace. Each public operation takes the same async lock, reads
 * the whole file, changes the list in memory and writes it back. Holding the lock keeps concurrent
 * add and remove calls from overwriting each other's changes. A file saved for another workspace,
 * or one that fails to deserialize, is deleted and treated as empty. Callers add states built from
 * actions, remove them by action Guid, and can read the set or delete the file outright.
 */
using Connecter.Components;
using Connecter.IO;
using Connecter.Threading;
using Connecter.Teamwork;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    class ActionsStorage
    {
        readonly IFileSystem mFileSystem;
        readonly ISettingsManager mSettingsManager;
        readonly FilePath mActionsFilePath;
        /// <summary>
        /// Guards every read-modify-write of the actions file; the private helpers below take no
        /// lock and rely on the caller holding this one.
        /// </summary>
        readonly AsyncLock mActionsLock = new AsyncLock();

        public ActionsStorage(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            // The file path is fixed at construction, but the workspace it belongs to is checked
            // again on every read.
            mActionsFilePath = settingsManager.GetComponentDirectory("GeneratePreviewsWithStudios").GetFilePath("ActionsStore.json");
        }

        public async Task<IEnumerable<ActionState>> GetActionStatesAsync()
        {
            using (await mActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var actionsState = await GetActionStatesAsyncCore().ConfigureAwait(false);
                // The list comes from a fresh deserialization or a new state, so changes the
                // caller makes to it never reach the file.
                return actionsState.ActionStates;
            }
        }

        public async Task ClearStorageAsync()
        {
            using (await mActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // After this, the next read finds no file and returns an empty state for the
                // current workspace.
                mFileSystem.DeleteFile(mActionsFilePath);
            }
        }

        public async Task AddActionsAsync(IEnumerable<GeneratePreviewWithStudioAction> actions)
        {
            using (await mActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var states = await GetActionStatesAsyncCore().ConfigureAwait(false);
                foreach (var action in actions)
                {
                    // No duplicate check is made, so adding the same action twice stores two
                    // entries with the same ActionGuid.
                    states.ActionStates.Add(new ActionState
                    {
                        ActionGuid = action.Guid,
                        ItemFilePath = action.ItemFilePath,
                        ItemGuid = action.Params.Item.Guid,
                        StudioGuid = action.Params.RenderingStudio.Guid,
                        Settings = (PreviewWithStudioGenerationSettings)action.Params.Settings
                    });
                }
                // If the Settings cast throws for any action, this line is never reached and the
                // file keeps its previous contents.
                SaveStatesToFile(states);
            }
        }

        public async Task RemoveStateForActionAsync(Guid actionGuid)
        {
            using (await mActionsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var states = await GetActionStatesAsyncCore().ConfigureAwait(false);
                // An unknown Guid removes nothing, but the file is still rewritten, and created if
                // it was absent.
                states.RemoveStateForAction(actionGuid);
                SaveStatesToFile(states);
            }
        }

        public Task RemoveStateForAction(GeneratePreviewWithStudioAction action)
        {
            return RemoveStateForActionAsync(action.Guid);
        }

        /// <summary>
        /// Must run under mActionsLock. Returns the stored state only when its WorkspaceID matches
        /// the current one. Otherwise it returns a new empty state stamped with the current
        /// workspace, so the next save rewrites the file for this workspace.
        /// </summary>
        async Task<ActionsStorageState> GetActionStatesAsyncCore()
        {
            if (mFileSystem.FileExists(mActionsFilePath))
            {
                string contents = await mFileSystem.ReadTextFromFileAsync(mActionsFilePath).ConfigureAwait(false);
                try
                {
                    var state = JSONSerializer.Instance.DeserializeFromString<ActionsStorageState>(contents);
                    // If deserialization yields null, reading WorkspaceID throws here and the
                    // catch below deletes the file.
                    if (state.WorkspaceID == GetWorkspaceID())
                    {
                        return state;
                    }
                    else
                    {
                        await mFileSystem.DeleteFileAsync(mActionsFilePath).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                    // Unreadable content is dropped without being reported, so a corrupt file
                    // resets storage to empty.
                    mFileSystem.DeleteFile(mActionsFilePath);
                }
            }

            return new ActionsStorageState
            {
                WorkspaceID = GetWorkspaceID()
            };
        }

        /// <summary>
        /// Hosted team workspaces are identified by their Guid, others by lower-cased location, so
        /// paths differing only in case match.
        /// </summary>
        string GetWorkspaceID()
        {
            // Example: the location C:\Work\Repo gives c:\work\repo, which equals an ID saved from
            // C:\work\REPO.
            if (mSettingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                // The cast relies on HostedTeamwork workspaces implementing
                // IHostedTeamworkWorkspace.
                return ((IHostedTeamworkWorkspace)mSettingsManager.ActiveWorkspace).Guid.ToString();
            }
            else
            {
                return mSettingsManager.ActiveWorkspace.Location.ToLower();
            }
        }

        void SaveStatesToFile(ActionsStorageState states)
        {
            string json = JSONSerializer.Instance.SerializeToString(states, Newtonsoft.Json.Formatting.Indented);
            // Replaces the whole file with the complete list and the workspace ID.
            mFileSystem.WriteDataToFile(mActionsFilePath, json);
        }
    }
}
