/*
 * Gives the item action a result. It follows the same order as the non-generic base: check
 * permissions, start the transaction, run the subclass work, then commit. The value from
 * ExecuteCoreAsync goes back only after the commit. Also holds CatalogueItemActionParams, which
 * keeps its target item as the concrete BaseItem.
 */
using Connecter;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    internal class CatalogueItemActionParams
    {
        public BaseItem Item { get; private set; }

        public CatalogueItemActionParams(IBaseItem item)
        {
            // The cast throws InvalidCastException for any other IBaseItem implementation, and a
            // null item is stored as null.
            Item = (BaseItem) item;
        }
    }

    /// <summary>
    /// An action that always results in a transaction being used.
    /// </summary>
    internal abstract class ItemsActionBase<TResult> : ItemsActionBaseImpl, IItemsAction<TResult>
    {
        protected ItemsActionBase(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IEnumerable<IBaseItem> targetItems) : base(transactionManager, permissionsManager, targetItems)
        {
        }

        protected ItemsActionBase(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IBaseItem targetItem) : this(transactionManager, permissionsManager, new IBaseItem[] { targetItem })
        {
        }

        public async Task<TResult> ExecuteAsync()
        {
            mPermissionsManager.VerifyPermissions(this.Permissions);
            using (ITransaction transaction = await mTransactionManager.StartTransationAsync(TransationType).ConfigureAwait(false))
            {
                TResult result = await ExecuteCoreAsync(transaction).ConfigureAwait(false);
                // Only if everything runs successfully do we commit the changes.
                transaction.Commit();
                // The value is returned from inside the using block, so the transaction is
                // committed and disposed before the caller gets it.
                return result;
            }
        }

        protected abstract Task<TResult> ExecuteCoreAsync(ITransaction transaction);
    }
}
