/*
 * Stars a batch of items. Items not yet starred are marked starred within the given transaction,
 * then a Starred attribute set to "True" is written for them through an ItemAttributesHelper. The
 * parameters object only carries the item list, which the constructor passes to the base class as
 * the target items. The result holds one ItemCommandResult per target item.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
  internal class StarItemsAction : ItemsActionBase<IEnumerable<ItemCommandResult>>
  {
    private readonly ItemAttributesHelper mItemAttributesHelper;

    public override string Permissions { get { return "None"; } }

    public override Connecter.Model.TransationType TransationType { get { return Connecter.Model.TransationType.Exclusive; } }

    public StarItemsAction(
      ITransactionManager transactionManager,
      IPermissionsManager permissionsManager,
      IItemAttributesContainer itemAttributesContainer,
      IWorkspaceServiceProvider workspaceServiceProvider,
      StarItemsActionParams prms)
      : base(transactionManager, permissionsManager, prms.Items)
    {
      mItemAttributesHelper = new ItemAttributesHelper(itemAttributesContainer, workspaceServiceProvider);
    }

    protected override async Task<IEnumerable<ItemCommandResult>> ExecuteCoreAsync(ITransaction tx)
    {
      try
      {
        // ToArray fixes the selection before Star runs, so the loop and the attribute write work
        // on the same items even if starring changes IsStarred.
        var allItemsToStar = TargetItems.Where(i => !i.IsStarred).ToArray();

        if (allItemsToStar.Any())
        {
          foreach (BaseItem i in allItemsToStar)
          {
            i.Star(tx);
          }

          await mItemAttributesHelper.AddOrUpdateAttributesAsync(allItemsToStar, ItemAttributeKeys.Starred, bool.TrueString).ConfigureAwait(false);
        }

        // Items that were already starred are skipped above but are still reported as successful.
        return TargetItems.Select(i => ItemCommandResult.SuccessfulFor(i)).ToArray();
      }
      catch (Exception ex)
      {
        // Any exception marks every target item as failed with that same exception, including
        // items already starred before it was thrown.
        return TargetItems.Select(i => ItemCommandResult.FailedFor(i, ex)).ToArray();
      }
    }
  }

  internal class StarItemsActionParams
  {
    public IEnumerable<IBaseItem> Items { get; private set; }

    public StarItemsActionParams(IEnumerable<IBaseItem> items)
    {
      this.Items = items;
    }
  }
}
