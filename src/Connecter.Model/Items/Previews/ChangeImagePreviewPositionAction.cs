using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
  /// <summary>
  /// Moves one custom preview of an item to a new position: the stored item entity reorders its
  /// previews (and records the workspace event), then the item's previews are synchronized with
  /// what was stored, all in one write transaction.
  /// </summary>
  internal class ChangeImagePreviewPositionAction : IItemsAction
  {
    private readonly IItemsFactory mItemsFactory;
    private readonly ITransactionManager mTransactionManager;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly ChangeImagePreviewPositionActionParams mParams;

    public ChangeImagePreviewPositionAction(IItemsFactory itemsFactory, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, ChangeImagePreviewPositionActionParams prms)
    {
      mItemsFactory = itemsFactory;
      mTransactionManager = transactionManager;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;

      TargetItems = new[] { mParams.Item };
    }

    public string Permissions
    {
      get { return ItemPermissions.ReorderCustomPreviews; }
    }

    public Connecter.Model.TransationType TransationType
    {
      get { return Connecter.Model.TransationType.Exclusive; }
    }

    public IEnumerable<IBaseItem> TargetItems { get; private set; }

    public async Task ExecuteAsync()
    {
      using (var tr = await mTransactionManager.StartTransationAsync(TransationType).ConfigureAwait(false))
      {
        var item = await ChangePositionInWorkspaceAsync().ConfigureAwait(false);
        if (item != null)
          mParams.Item.SynchronizeCustomPreviews(tr, mItemsFactory.CreatePreviews(item.Previews));

        tr.Commit();
      }
    }

    /// <summary>
    /// Gives null when the stored order did not change.
    /// </summary>
    private Task<ItemEntity> ChangePositionInWorkspaceAsync()
    {
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
      {
        var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
        var itemEntity = itemsDataProvider.FindByID(mParams.Item.ID, ItemLoadOptions.None);
        if (itemEntity == null)
          throw new InvalidOperationException(string.Format("Cannot find item with id {0}", mParams.Item.ID));

        var previewEntity = itemEntity.Previews.FirstOrDefault(p => p.Guid == mParams.Preview.Guid);
        if (previewEntity == null)
          throw new InvalidOperationException(string.Format("Cannot find preview {0} of item with id {1}", mParams.Preview.Guid, mParams.Item.ID));

        return itemEntity.ChangePreviewPosition(previewEntity, mParams.NewPosition) ? itemEntity : null;
      });
    }
  }
}
