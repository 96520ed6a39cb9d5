/*
 * Unhides a batch of items. The hidden items among the targets are unhidden within the given
 * transaction, then their Hidden attribute is deleted through an ItemAttributesHelper. The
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
  internal class UnhideItemsAction : ItemsActionBase<IEnumerable<ItemCommandResult>>
  {
    private readonly ItemAttributesHelper mItemAttributesHelper;

    public override string Permissions { get { return "None"; } }

    public override Connecter.Model.TransationType TransationType { get { return Connecter.Model.TransationType.Exclusive; } }

    public UnhideItemsAction(
      ITransactionManager transactionManager,
      IPermissionsManager permissionsManager,
      IItemAttributesContainer itemAttributesContainer,
      IWorkspaceServiceProvider workspaceServiceProvider,
      UnhideItemsActionParams prms)
      : base(transactionManager, permissionsManager, prms.Items)
    {
      mItemAttributesHelper = new ItemAttributesHelper(itemAttributesContainer, workspaceServiceProvider);
    }

    protected async override Task<IEnumerable<ItemCommandResult>> ExecuteCoreAsync(ITransaction tx)
    {
      try
      {
        // ToArray fixes the selection before Unhide runs, so the loop and the attribute delete
        // work on the same items even if unhiding clears IsHidden.
        var allHiddenItems = TargetItems.Where(i => i.IsHidden).ToArray();

        if (allHiddenItems.Any())
        {
          foreach (BaseItem i in allHiddenItems)
          {
            i.Unhide(tx);
          }

          await mItemAttributesHelper.DeleteAttributesAsync(allHiddenItems, ItemAttributeKeys.Hidden).ConfigureAwait(false);
        }

        // Items that were not hidden are skipped above but are still reported as successful.
        return TargetItems.Select(i => ItemCommandResult.SuccessfulFor(i)).ToArray();
      }
      catch (Exception ex)
      {
        // Any exception marks every target item as failed with that same exception, including
        // items that were never hidden.
        return TargetItems.Select(i => ItemCommandResult.FailedFor(i, ex)).ToArray();
      }
    }
  }

  internal class UnhideItemsActionParams
  {
    public IEnumerable<IBaseItem> Items { get; private set; }

    public UnhideItemsActionParams(IEnumerable<IBaseItem> items)
    {
      this.Items = items;
    }
  }
}
