/*
 * Runs an item action inside one transaction. It checks the action's permissions, opens a
 * transaction of the action's type, and lets the subclass's ExecuteCoreAsync work against that
 * transaction. It commits only if that work finishes without throwing. The single-item constructor
 * wraps its item in a one-element array and passes it to the collection constructor.
 */
using Connecter;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    /// <summary>
    /// An action that always results in a transaction being used.
    /// </summary>
    internal abstract class ItemsActionBase : ItemsActionBaseImpl, IItemsAction
    {
        protected ItemsActionBase(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IEnumerable<IBaseItem> targetItems) : base(transactionManager, permissionsManager, targetItems)
        {
        }

        protected ItemsActionBase(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IBaseItem targetItem) : this(transactionManager, permissionsManager, new IBaseItem[] { targetItem })
        {
        }

        public async Task ExecuteAsync()
        {
            // The check runs before any transaction is opened, so a failed check throws without
            // starting one.
            mPermissionsManager.VerifyPermissions(this.Permissions);
            using (ITransaction transaction = await mTransactionManager.StartTransationAsync(TransationType).ConfigureAwait(false))
            {
                await ExecuteCoreAsync(transaction).ConfigureAwait(false);
                // Only if everything runs successfully do we commit the changes.
                transaction.Commit();
            }
        }

        protected abstract Task ExecuteCoreAsync(ITransaction transaction);
    }
}
