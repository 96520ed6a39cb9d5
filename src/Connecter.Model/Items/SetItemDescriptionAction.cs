/*
 * Sets an item's description in both the domain object and its workspace entity under an Exclusive
 * transaction. The domain item changes first, then a workspace command gets or creates the entity,
 * updates its description and saves. An item that was not catalogued yet is then catalogued with
 * the entity's ID, Guid, description and rating, so setting a description also catalogues it.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;
    using System;
    using System.Threading.Tasks;

    internal class SetItemDescriptionAction : ItemsActionBase
    {
        #region Fields

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;
        private readonly string mDescription;

        #endregion

        #region Public properties
        
        public override string Permissions
        {
            get
            {
                return ItemPermissions.UpdateDescription;
            }
        }
        
        public override Connecter.Model.TransationType TransationType
        {
            get
            {
                return Connecter.Model.TransationType.Exclusive;
            }
        }

        #endregion

        public SetItemDescriptionAction(
			ITransactionManager transactionManager, 
			IPermissionsManager permissionsManager,
		    IWorkspaceServiceProvider workspaceServiceProvider,
		    SetItemDescriptionActionParams prms) : base(transactionManager, permissionsManager, prms.Item)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItem = prms.Item;
            mDescription = prms.Description;
        }
        
        protected async override Task ExecuteCoreAsync(ITransaction transaction)
        {
            mItem.ChangeDescription(transaction,mDescription);
            // Stays null until the command's lambda runs, and it is read only after the awaited
            // command has completed.
            ItemEntity itemEntity = null;
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
                {
                    itemEntity = cmdCtx.GetOrCreateEntityFor(mItem);
                    itemEntity.ChangeDescription(mDescription);
                }).ConfigureAwait(false);
            if (!mItem.IsCatalogued)
            {
                // The catalogue values come from the saved entity, so a newly created entity
                // supplies the ID and Guid.
                mItem.Catalogue(transaction, itemEntity.ID, itemEntity.Guid.ToGuid(), itemEntity.Description, itemEntity.Rating);
            } 
        }
    }
}
