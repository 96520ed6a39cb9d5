/*
 * Sets the rating of a single item. The model item's rating is changed in the transaction first. A
 * workspace command that saves changes then applies the same rating to the item's stored entity,
 * creating that entity if needed. If the item is not yet catalogued, it is catalogued with the ID,
 * GUID, description and rating read back from that saved entity. No exception is caught here.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
  internal class RateItemAction : ItemsActionBase
  {
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly RateItemActionParams mParams;

    public override string Permissions { get { return ItemPermissions.RateItems; } }

    public override Connecter.Model.TransationType TransationType { get { return Connecter.Model.TransationType.Exclusive; } }

    public RateItemAction(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IWorkspaceServiceProvider workspaceServiceProvider, RateItemActionParams prms)
      : base(transactionManager, permissionsManager, prms.Item)
    {
      mParams = prms;
      mWorkspaceServiceProvider = workspaceServiceProvider;
    }

    protected override async Task ExecuteCoreAsync(ITransaction tx)
    {
      mParams.Item.ChangeRating(tx, mParams.Rating);
      var updatedEntity = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdCtx) => GetRatingDataAccessRequest(cmdCtx)).ConfigureAwait(false);

      // Cataloguing has to come after the save, because it needs the ID and GUID of the entity
      // returned by the workspace command.
      if (!mParams.Item.IsCatalogued)
      {
        mParams.Item.Catalogue(tx, updatedEntity.ID, updatedEntity.Guid.ToGuid(), updatedEntity.Description, updatedEntity.Rating);
      }
    }

    private Model.BusinessObjects.ItemEntity GetRatingDataAccessRequest(Connecter.DataAccess.IWorkspaceCommandContext cmdCtx)
    {
      // SkipTags: only the rating is changed on the entity, so the item's tags are not
      // loaded.
      var dbItem = cmdCtx.GetOrCreateEntityFor(mParams.Item, Connecter.DataAccess.ItemLoadOptions.SkipTags);
      dbItem.ChangeRating(mParams.Rating);
      return dbItem;
    }
  }

  internal class RateItemActionParams
  {
    public BaseItem Item { get; private set; }

    public ItemRating Rating { get; private set; }

    public RateItemActionParams(IBaseItem item, ItemRating rating)
    {
      // This is a direct cast, so an item that is not a BaseItem throws InvalidCastException as
      // soon as the parameters are created.
      this.Item = (BaseItem)item;
      this.Rating = rating;
    }
  }
}
