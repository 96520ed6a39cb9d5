/*
 * Rebuilds the in-memory dynamic subsets from storage. It queries every stored
 * DynamicSubsetEntity, deserializes each entity's JSON Data into DynamicSubsetData, and creates a
 * DynamicSubset from it. The resulting array is passed to the container in a single Load call.
 */
#region Using Directives

using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class LoadDynamicSubsetsAction
  {
    #region Construction

    public LoadDynamicSubsetsAction(
      DynamicSubsetsContainer dynamicSubsetsContainer,
      IWorkspaceServiceProvider workspaceServiceProvider)
    {
      mDynamicSubsetsContainer = dynamicSubsetsContainer;
      mWorkspaceServiceProvider = workspaceServiceProvider;
    }

    #endregion

    #region Methods

    internal async Task ExecuteAsync()
      {
          IEnumerable<DynamicSubsetEntity> entities = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
              ctx => ctx.DynamicSubsetsDataProvider().GetAll()).ConfigureAwait(false);

          // ToArray forces every entity to be deserialized before Load. If any entity fails, the
          // whole load fails and the container is left untouched.
          IDynamicSubset[] dynamicSubsets = entities.Select(e => CreateDynamicSubsetsFromEntity(e)).ToArray();

          mDynamicSubsetsContainer.Load(dynamicSubsets);
      }

      IDynamicSubset CreateDynamicSubsetsFromEntity(DynamicSubsetEntity entity)
      {
          // The identity comes from entity.ID. Name, index, source, stacking, sorting and filter
          // settings come from the JSON payload.
          DynamicSubsetData data = JSONSerializer.Instance.DeserializeFromString<DynamicSubsetData>(entity.Data);

          return new DynamicSubset(
              entity.ID,
              data.Name,
              data.Index,
              data.Source,
              data.StackingSettings,
              data.ItemSortingState,
              data.ItemsFilterStates,
              data.AdditionalItemsFiltersSettings);
      }

    #endregion

    #region Data

    readonly DynamicSubsetsContainer mDynamicSubsetsContainer;
    readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

    #endregion
  }
}
