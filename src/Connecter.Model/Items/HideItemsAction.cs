/*
 * Hides a batch of items. Items not yet hidden are marked hidden within the given transaction,
 * then a Hidden attribute set to "True" is written for them through an ItemAttributesHelper. The
 * parameters object only carries the item list, which the constructor passes to the base class as
 * the target items. The result holds one ItemCommandResult per target item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
  internal class HideItemsAction : ItemsActionBase<IEnumerable<ItemCommandResult>>
  {
    private readonly ItemAttributesHelper mItemAttributesHelper;

    public override string Permissions { get { return "None"; } }

    public override Connecter.Model.TransationType TransationType { get { return Connecter.Model.TransationType.Exclusive; } }

    public HideItemsAction(
      ITransactionManager transactionManager,
      IPermissionsManager permissionsManager,
      IItemAttributesContainer itemAttributesContainer,
      IWorkspaceServiceProvider workspaceServiceProvider,
      HideItemsActionParams prms)
      : base(transactionManager, permissionsManager, prms.Items)
    {
      mItemAttributesHelper = new ItemAttributesHelper(itemAttributesContainer, workspaceServiceProvider);
    }

    protected override async Task<IEnumerable<ItemCommandResult>> ExecuteCoreAsync(ITransaction tx)
    {
      try
      {
        // ToArray fixes the selection before Hide runs, so the loop and the attribute write work
        // on the same items even if hiding changes IsHidden.
        var allItemsToHide = TargetItems.Where(i => !i.IsHidden).ToArray();

        if (allItemsToHide.Any())
        {
          foreach (BaseItem i in allItemsToHide)
          {
            i.Hide(tx);
          }

          await mItemAttributesHelper.AddOrUpdateAttributesAsync(allItemsToHide, ItemAttributeKeys.Hidden, bool.TrueString).ConfigureAwait(false);
        }

        // Items that were already hidden are skipped above but are still reported as successful.
        return TargetItems.Select(i => ItemCommandResult.SuccessfulFor(i)).ToArray();
      }
      catch (Exception ex)
      {
        // Any exception marks every target item as failed with that same exception, including
        // items already hidden before it was thrown.
        return TargetItems.Select(i => ItemCommandResult.FailedFor(i, ex)).ToArray();
      }
    }
  }

  internal class HideItemsActionParams
  {
    public IEnumerable<IBaseItem> Items { get; private set; }

    public HideItemsActionParams(IEnumerable<IBaseItem> items)
    {
      this.Items = items;
    }
  }
}
