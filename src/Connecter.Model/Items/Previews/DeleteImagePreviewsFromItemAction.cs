/*
 * Removes custom image previews from one item inside a single exclusive transaction, both from the
 * in-memory item and from the workspace store. ExecuteAsync returns a completed task when there is
 * nothing to delete. Otherwise DeleteItemPreviewsAsync removes the previews from the item and
 * deletes the matching entities through a workspace command. It then rebuilds the item's preview
 * list from the previews the entity still holds, and commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
  internal class DeleteImagePreviewsFromItemAction : IItemsAction
  {
    private bool mIsExecuted;

    public DeleteImagePreviewsFromItemAction(IItemsFactory itemsFactory, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, DeleteImagePreviewsFromItemActionPrams prms)
    {
      mItemsFactory = itemsFactory;
      mTransactionManager = transactionManager;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;

      TargetItems = new[] { mParams.Item };
    }

    public string Permissions
    {
      get { return ItemPermissions.RemoveCustomPreviews; }
    }

    public Connecter.Model.TransationType TransationType
    {
      get { return Connecter.Model.TransationType.Exclusive; }
    }

    public IEnumerable<IBaseItem> TargetItems { get; private set; }

    public Task ExecuteAsync()
    {
      // Set before the empty check, so a call with no previews still counts as executed.
      mIsExecuted = true;
      if (!mParams.Previews.Any())
        return Task.FromResult(false);

      return DeleteItemPreviewsAsync();
    }

    private readonly IItemsFactory mItemsFactory;
    private readonly ITransactionManager mTransactionManager;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly DeleteImagePreviewsFromItemActionPrams mParams;
    private async Task DeleteItemPreviewsAsync()
    {
      using (var tr = await mTransactionManager.StartTransationAsync(TransationType).ConfigureAwait(false))
      {
        // Previews is enumerated here, in the Any check and again by RemoveCustomPreviews, so it
        // must yield the same items each time.
        var previewIDs = mParams.Previews.Select(p => p.ID).ToHashSet();
        mParams.Item.RemoveCustomPreviews(tr, mParams.Previews);

        var item = await DeletePreviewsFromWorkspaceAsync(previewIDs).ConfigureAwait(false);
        mParams.Item.SynchronizeCustomPreviews(tr, mItemsFactory.CreatePreviews(item.Previews));

        // If the entity lookup throws, control leaves the using block before this line and the
        // transaction is disposed without Commit.
        tr.Commit();
      }
    }

    private Task<ItemEntity> DeletePreviewsFromWorkspaceAsync(HashSet<long> previewIDs)
    {
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
      {
        var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
        var itemEntity = itemsDataProvider.FindByID(mParams.Item.ID, ItemLoadOptions.None);
        if (itemEntity == null)
          throw new InvalidOperationException(string.Format("Cannot find item with id {0}", mParams.Item.ID));
        
        var deletedEntities = itemEntity.RemovePreviewWithIDs(previewIDs);
        if(deletedEntities.Any())
          cmdCtx.GetDataProvider<IItemPreviewsDataProvider>().Delete(deletedEntities);

        return itemEntity;
      });
    }
  }
}
