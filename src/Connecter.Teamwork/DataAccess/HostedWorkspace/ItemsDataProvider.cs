/*
 * Exports a non-shared items provider for the hosted workspace that saves at the items ordering
 * priority and deletes a repository's items by loading them with the inherited query and passing
 * them to Delete.
 */
using System.Linq;
using Connecter;
using Connecter.IO;
using Connecter.DataAccess;
using System.ComponentModel.Composition;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	[Export(typeof(IItemsDataProvider))]
	[Export(typeof(IReadOnlyItemsDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class ItemsDataProvider : ItemsDataProviderBase
	{
		public override double SavingChangesOrderingPriority
		{
			get
			{
				return DataProviderSavingChangedOrderingPriorities.Items;
			}
		}

		public override void DeleteItemsAndPreviewsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
		{
			var items = this.FindItemsFromRepository(repositoryPath, includeSubrepositories, ItemLoadOptions.None);
			// An empty match skips Delete, so no removal is recorded.
			if (items.Any())
			{
				this.Delete(items);
			}
		}
	}
}
