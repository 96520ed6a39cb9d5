/*
 * Uncatalogues a set of items under the UncatalogueItems permission. The items are first deleted
 * from the workspace in a command that saves its changes, and only after that command completes is
 * each item uncatalogued and stripped of its attributes inside the action's transaction. The
 * params class just carries the item list to the base constructor.
 */
namespace Connecter.Model.Items
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using BusinessObjects;
	using Connecter.DataAccess;
	using Connecter.Model;
	using Connecter.Model.BusinessObjects;

	internal class UncatalogueItemsAction : ItemsActionBase
	{
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

		public UncatalogueItemsAction(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IWorkspaceServiceProvider workspaceServiceProvider, UncatalogueItemsActionParams prms)
			: base(transactionManager, permissionsManager, prms.Items)
		{
			this.mWorkspaceServiceProvider = workspaceServiceProvider;
		}

		public override string Permissions => ItemPermissions.UncatalogueItems;

		protected override async Task ExecuteCoreAsync(ITransaction tx)
		{
			// first remove items from the workspace
			await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, this.RemoveItemsFromDatabase).ConfigureAwait(false);

			// then delete the item stuff
			foreach (BaseItem item in this.TargetItems)
			{
				// Both calls use the same transaction passed into ExecuteCoreAsync, so they belong
				// to the action's transaction.
				item.Uncatalogue(tx);
				item.ClearAttributes(tx);
			}
		}

		private void RemoveItemsFromDatabase(IWorkspaceCommandContext cmdCtx)
		{
			foreach (IBaseItem item in this.TargetItems)
				cmdCtx.DeleteItemFromWorkspace(item);
		}
	}

	internal class UncatalogueItemsActionParams
	{
		public IEnumerable<IBaseItem> Items { get; private set; }

		public UncatalogueItemsActionParams(IEnumerable<IBaseItem> items)
		{
			this.Items = items;
		}
	}

}
