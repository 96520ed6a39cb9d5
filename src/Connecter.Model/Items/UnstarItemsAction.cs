/*
 * Unstars the starred items among the action's targets in an exclusive transaction, then deletes
 * their Starred attribute through ItemAttributesHelper. Every target gets a result: success for
 * all if no exception occurs, otherwise a failure carrying the same exception for all, including
 * items that were never starred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class UnstarItemsAction : ItemsActionBase<IEnumerable<ItemCommandResult>>
    {
        private readonly ItemAttributesHelper mItemAttributesHelper;

        #region Constructor

        public UnstarItemsAction(
            ITransactionManager transactionManager,
            IPermissionsManager permissionsManager,
            IItemAttributesContainer itemAttributesContainer,
            IWorkspaceServiceProvider workspaceServiceProvider,
            UnstarItemsActionParams prms)
            : base(transactionManager, permissionsManager, prms.Items)
        {
            mItemAttributesHelper = new ItemAttributesHelper(itemAttributesContainer, workspaceServiceProvider);
        }
        #endregion Constructor

        #region Overrides of ActionBase

        public override string Permissions => "None";
        public override Connecter.Model.TransationType TransationType => Connecter.Model.TransationType.Exclusive;
        protected override async Task<IEnumerable<ItemCommandResult>> ExecuteCoreAsync(ITransaction tx)
        {
            try
            {
                // Items that are not starred are left alone but still get a success result.
                var itemsToUnstar = TargetItems.Where(i => i.IsStarred).ToArray();

                if (itemsToUnstar.Any())
                {
                    foreach (var item in itemsToUnstar)
                    {
                        // A target that is not a BaseItem throws here, and the catch below fails
                        // every item.
                        var itemEntity = (BaseItem) item;
                        itemEntity.Unstar(tx);
                    }

                    // An exception from here also fails every result, even though Unstar has
                    // already run for each item.
                    await mItemAttributesHelper.DeleteAttributesAsync(itemsToUnstar, ItemAttributeKeys.Starred).ConfigureAwait(false);
                }

                return TargetItems.Select(i => ItemCommandResult.SuccessfulFor(i)).ToArray();
            }
            catch (Exception ex)
            {
                return TargetItems.Select(i => ItemCommandResult.FailedFor(i, ex)).ToArray();
            }
        }
        #endregion Overrides of ActionBase
    }
}
