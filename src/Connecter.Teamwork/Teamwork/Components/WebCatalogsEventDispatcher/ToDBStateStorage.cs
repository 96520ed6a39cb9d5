/*
 * Keeps three values through a settings provider that is created once for one workspace and a
 * fixed section: the last event ID, the current step state and the last step error. Each
 * IStateStorage method maps to one key of WebCatalogEventDispatcherSettingsKeys, with the ID
 * stored as a long and the state and error stored as JSON. None of the async methods awaits
 * anything, so each runs synchronously and returns an already completed task, and any provider
 * exception is carried in that task.
 */
using System;
using System.Threading.Tasks;
using Connecter;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class ToDBStateStorage : IStateStorage
    {
        #region Consts.

        /// <summary>
        /// Passed unchanged to the factory, so every instance asks for the same section within its
        /// workspace.
        /// </summary>
        private const string SectionID = "4be9022e-e4c5-43b6-a8d5-4a0c805b0857";

        #endregion

        #region Private members.

        private readonly ISettingsProvider mSettingsProvider;

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="settingsProviderFactory"></param>
        public ToDBStateStorage(IHostedTeamworkWorkspace workspace, IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory)
        {
            // Every method below reuses this one provider, so all of their keys live in this
            // section.
            mSettingsProvider = settingsProviderFactory.CreateSettingsProvider(workspace, SectionID);
        }

        #endregion

        #region IStateStorage members.

        /// <summary>
        /// LastEventID.
        /// </summary>
        /// <returns>Task-object.</returns>
        public async Task<Int64> GetLastEventIDAsync()
        {
            // Returning -1 when nothing has been saved lets callers tell a fresh start apart from
            // a stored ID such as 0.
            if (!mSettingsProvider.Exists((ushort)WebCatalogEventDispatcherSettingsKeys.LastEventID))
            {
                return -1;
            }

            return mSettingsProvider.GetLongValue((ushort)WebCatalogEventDispatcherSettingsKeys.LastEventID);
        }

        /// <summary>
        /// Get State.
        /// </summary>
        /// <returns>Task-object.</returns>
        public async Task<StepState> GetStepStateAsync()
        {
            // Reads the JSON stored under the State key, which is the same key SaveStepStateAsync
            // writes.
            return mSettingsProvider.TryGetSettingValueJSON<StepState>((ushort)WebCatalogEventDispatcherSettingsKeys.State);
        }

        /// <summary>
        /// Get StepError.
        /// </summary>
        /// <returns>Task-object.</returns>
        public async Task<StepError> GetStepErrorAsync()
        {
            return mSettingsProvider.TryGetSettingValueJSON<StepError>((ushort)WebCatalogEventDispatcherSettingsKeys.StepError);
        }

        /// <summary>
        /// Save StepState.
        /// </summary>
        /// <param name="state"></param>
        /// <returns>Task-object.</returns>
        public async Task SaveStepStateAsync(StepState state)
        {
            mSettingsProvider.SetSettingValueJSON<StepState>((ushort)WebCatalogEventDispatcherSettingsKeys.State, state);
        }

        /// <summary>
        /// Save LastEventID.
        /// </summary>
        /// <param name="lastEventID"></param>
        /// <returns>Task-object.</returns>
        public async Task SaveLastEventIDAsync(Int64 lastEventID)
        {
            // Overwrites the previous ID, so a later GetLastEventIDAsync returns this value
            // instead of -1.
            mSettingsProvider.SetLongValue((ushort)WebCatalogEventDispatcherSettingsKeys.LastEventID, lastEventID);
        }

        /// <summary>
        /// Save StepError.
        /// </summary>
        /// <param name="error"></param>
        /// <returns>Task-object.</returns>
        public async Task SaveStepErrorAsync(StepError error)
        {
            mSettingsProvider.SetSettingValueJSON<StepError>((ushort)WebCatalogEventDispatcherSettingsKeys.StepError, error);
        }

        /// <summary>
        /// Clears StepError.
        /// </summary>
        /// <returns>Task-object.</returns>
        public async Task ClearStepErrorAsync()
        {
            // Deletes the key instead of storing an empty error, so no error entry exists after
            // this call.
            mSettingsProvider.DeleteSetting((ushort)WebCatalogEventDispatcherSettingsKeys.StepError);
        }

        #endregion
    }
}
