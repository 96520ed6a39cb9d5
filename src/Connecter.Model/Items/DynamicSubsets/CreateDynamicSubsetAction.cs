/*
 * Builds a dynamic subset from the application's current state, stores it, and adds it to the
 * in-memory container. ExecuteAsync asks the factory for subset data and gives it the container's
 * next index. It then persists the serialized data as a new entity in a SaveChanges workspace
 * command. After that command finishes, it builds the DynamicSubset from the entity's ID and the
 * same data. Because storing comes first, the object added to the container carries the ID of its
 * stored entity, and if the command throws, the container is left unchanged.
 */
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.DynamicSubsets
{
    class CreateDynamicSubsetAction
    {
        private readonly DynamicSubsetsContainer mDynamicSubsetsContainer;
        private readonly DynamicSubsetDataFactory mDynamicSubsetDataFactory;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public CreateDynamicSubsetAction(DynamicSubsetsContainer dynamicSubsetsContainer,
                                         DynamicSubsetDataFactory dynamicSubsetDataFactory,
                                         IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mDynamicSubsetsContainer = dynamicSubsetsContainer;
            mDynamicSubsetDataFactory = dynamicSubsetDataFactory;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        internal async Task<CreateDynamicSubsetFromCurrentStateResult> ExecuteAsync()
        {
            DynamicSubsetData subsetData = await mDynamicSubsetDataFactory.TryCreateSourceFromCurrentStateAsync().ConfigureAwait(false);

            // A null result from the factory means no subset could be built from the current
            // state. That case is reported as InvalidApplicationState and nothing is stored or
            // added.
            if (subsetData != null)
            {
                // The index is assigned before serialization so that the stored JSON holds the
                // same index as the in-memory subset built below.
                subsetData.Index = mDynamicSubsetsContainer.GetNextIndex();

                DynamicSubsetEntity dynamicSubsetEntity = await AddDynamicSubsetToWorkspaceAsync(subsetData).ConfigureAwait(false);
                DynamicSubset dynamicSubset = new DynamicSubset(dynamicSubsetEntity.ID, subsetData.Name, subsetData.Index, subsetData.Source,
                                                                subsetData.StackingSettings, subsetData.ItemSortingState, subsetData.ItemsFilterStates,
                                                                subsetData.AdditionalItemsFiltersSettings);

                mDynamicSubsetsContainer.Add(dynamicSubset);

                return CreateDynamicSubsetFromCurrentStateResult.Successful(dynamicSubset);
            }

            return CreateDynamicSubsetFromCurrentStateResult.InvalidApplicationState;
        }

        /// <summary>
        /// Serialization finishes before the command starts. The command callback therefore only
        /// creates the entity from the ready JSON string, adds it through the data provider, and
        /// returns it as the command's result.
        /// </summary>
        private async Task<DynamicSubsetEntity> AddDynamicSubsetToWorkspaceAsync(DynamicSubsetData subset)
        {
            string serializedSubset
                = await JSONSerializer.Instance.SerializeToStringAsync(subset).ConfigureAwait(continueOnCapturedContext: false);

            DynamicSubsetEntity result
                = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                                                                             cmdCtx =>
                                                                             {
                                                                                 DynamicSubsetEntity dynamicSubsetEntity
                                                                                     = new DynamicSubsetEntity(
                                                                                     serializedSubset);

                                                                                 cmdCtx.DynamicSubsetsDataProvider()
                                                                                     .Add(dynamicSubsetEntity);

                                                                                 return dynamicSubsetEntity;
                                                                             }).ConfigureAwait(false);

            return result;
        }
    }
}
