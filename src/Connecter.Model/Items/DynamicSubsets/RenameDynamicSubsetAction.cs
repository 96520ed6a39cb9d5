/*
 * Renames a dynamic subset in memory first, then rewrites its stored JSON from the renamed object.
 * Any exception during the rename or the save puts the old name back.
 */
#region Using Directives

using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

using System;
using System.Threading.Tasks;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class RenameDynamicSubsetAction
  {
    #region Construction

    public RenameDynamicSubsetAction(
      IWorkspaceServiceProvider workspaceServiceProvider,
      RenameDynamicSubsetActionParams @params)
    {
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = @params;
    }

    #endregion

    #region Properties

    DynamicSubset DynamicSubset
    {
      get { return mParams.DynamicSubset; }
    }

    #endregion

    #region Methods

    public async Task ExecuteAsync()
    {
      // Save the old name first in case of exceptions.
      string oldName = DynamicSubset.Name;

      try
      {
        DynamicSubset.Rename(mParams.NewName);
        await UpdateSourceInWorkspaceAsync().ConfigureAwait(false);
      }
      catch (Exception)
      {
        // The exception is not rethrown. Callers see a normal completion, with the old name in
        // memory after a failure.
        DynamicSubset.Rename(oldName);
      }
    }

    Task UpdateSourceInWorkspaceAsync()
    {
      // The full subset data is serialized, not only the name, so the stored record is replaced
      // with whatever the object holds now.
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
      {
        DynamicSubsetEntity entity = ctx.DynamicSubsetsDataProvider().GetByID(DynamicSubset.ID);

        // When no entity has this ID, nothing is written and no error is raised. The in-memory
        // rename then stays without a stored counterpart.
        if (entity != null)
          entity.Data = JSONSerializer.Instance.SerializeToString(DynamicSubset.GetDynamicSubsetData());
      });
    }

    #endregion

    #region Data

    readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    readonly RenameDynamicSubsetActionParams mParams;

    #endregion
  }
}
