using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Components.SelectAssetsMessagesHandler
{
	/// <summary>
	/// Selects the item in the items view corresponding to a file path.
	/// </summary>
	class LocateItemAction
	{
		private readonly IItemsView mItemsView;
		private readonly IRepositoriesView mRepositoriesView;
		private readonly FilePath mFilePath;

		public LocateItemAction (IItemsView itemsView, IRepositoriesView repositoriesView, FilePath filePath)
		{
			mItemsView = itemsView;
			mRepositoriesView = repositoriesView;
			mFilePath = filePath;
		}

		/// <summary>
		/// async void, so callers cannot await this or see its failures. Every exception must
		/// therefore be caught and logged here.
		/// </summary>
		public async void Execute ()
		{
			try
			{
				var directoryPath = mFilePath.DirectoryPath;

				// Examine if the selected repository corresponds to current file path
				var repository = mRepositoriesView.SelectedRepository;

				// Expand repository if needed and wait for items listing.
				if (repository == null || repository.DirectoryPath != directoryPath)
				{
					// Awaited so that the folder's listing has started before selection checks
					// whether items are still being supplied.
					await mRepositoriesView.ExpandRepositoryAsync(mFilePath.DirectoryPath, true);
				}

				// Select item
				SelectItem();
			}
			catch (Exception ex)
			{
				Task.Run(() =>
				{
					Log.Error(ex, "Error while running expand and select folder");
				});
			}
		}

		private void SelectItem ()
		{
			if (mItemsView.IsSupplying)
			{
				// Selection is deferred until the current supply ends. The handler runs once.
				mItemsView.SupplyEnded += OnItemsViewSupplyEndedEventHandler;
				return;
			}

			mItemsView.SelectItemWithPath(mFilePath);
		}

		private void OnItemsViewSupplyEndedEventHandler (object sender, EventArgs e)
		{
			// Unsubscribe first, so later supplies don't re-select this path.
			mItemsView.SupplyEnded -= OnItemsViewSupplyEndedEventHandler;

			mItemsView.SelectItemWithPath(mFilePath);
		}
	}
}
