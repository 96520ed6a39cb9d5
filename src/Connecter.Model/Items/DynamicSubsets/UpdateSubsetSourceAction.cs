/*
 * Replaces an existing dynamic subset's data with a fresh capture of the current application
 * state, then persists it. When the factory returns null, the subset is left untouched and
 * InvalidApplicationState is returned. If saving fails, the previous data is restored and the
 * exception is rethrown. Unlike the rename action, the failure reaches the caller.
 */
#region Using Directives

using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

using System;
using System.Threading.Tasks;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class UpdateSubsetSourceAction
  {
    #region Construction

    public UpdateSubsetSourceAction(
      DynamicSubsetDataFactory dynamicSubsetDataFactory,
      IWorkspaceServiceProvider workspaceServiceProvider,
      UpdateSubsetSourceActionParams prms)
    {
      mDynamicSubsetDataFactory = dynamicSubsetDataFactory;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;
    }

    #endregion

    #region Properties

    DynamicSubset DynamicSubset
    {
      get { return mParams.DynamicSubset; }
    }

    #endregion

    #region Methods

    public async Task<CreateUpdateDynamicSubsetFromCurrentStateStatus> ExecuteAsync()
      {
          DynamicSubsetData data = await mDynamicSubsetDataFactory.TryCreateSourceFromCurrentStateAsync().ConfigureAwait(false);

          if (data == null)
              return CreateUpdateDynamicSubsetFromCurrentStateStatus.InvalidApplicationState;

          // Takes a snapshot of the old data before Update, because the rollback needs it once the
          // object has been changed.
          DynamicSubsetData oldData = DynamicSubset.GetDynamicSubsetData();

          // The in-memory update happens before the save, so the serialization below writes the
          // new data.
          DynamicSubset.Update(data);

          try
          {
              await UpdateSourceInWorkspaceAsync().ConfigureAwait(false);
          }
          catch (Exception)
          {
              // Rollback restores the in-memory subset. The throw then passes the original
              // exception on.
              mParams.DynamicSubset.Update(oldData);

              throw;
          }

          return CreateUpdateDynamicSubsetFromCurrentStateStatus.Successful;
      }

      Task UpdateSourceInWorkspaceAsync()
      {
          return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
          {
              DynamicSubsetEntity entity = ctx.DynamicSubsetsDataProvider().GetByID(DynamicSubset.ID);

              // A missing entity is skipped silently, and ExecuteAsync still reports Successful.
              if (null != entity)
                  entity.Data = JSONSerializer.Instance.SerializeToString(DynamicSubset.GetDynamicSubsetData());
          });
      }

    #endregion

    #region Data

    readonly DynamicSubsetDataFactory mDynamicSubsetDataFactory;
    readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    readonly UpdateSubsetSourceActionParams mParams;

    #endregion
  }
}
