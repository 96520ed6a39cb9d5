/*
 * Supplies items from every root repository and their subrepositories. The initial supply runs on
 * a thread-pool task, and its outcome is routed back through the captured context: an error goes
 * to SupplyError, a cancellation to CancelSupply, and completion to EndSupply.
 * OnItemsSuppliesWhenCompleted uses the same repository walk inside a container task but calls the
 * resupply variant. Both paths call SetRepositories with the walked set before they visit any
 * repository.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model
{
	/// <summary>
	/// An items supply action which obtains items in all repositories, and their subrepositories.
	/// </summary>
	internal class SearchItemsInAllRepositoriesSupplyAction : SearchItemsSupplyActionBase
	{
		private readonly IRootRepositoriesContainer mRepositoriesContainer;

		protected override bool IncludeChildRepositories => true;

		/// <summary>
		/// Adds a second case to the base rule: a container can also be supplied after completion
		/// when this action was cancelled.
		/// </summary>
		protected override bool CanSupplyContainerIfCompleted => base.CanSupplyContainerIfCompleted || IsCancelled;

		public SearchItemsInAllRepositoriesSupplyAction(IItemTypeSystem typeSystem, IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, IRootRepositoriesContainer repositoriesContainer, IImageFilesManager imageFilesManager, string searchString, ItemsSearchOptions searchOptions)
			: base(typeSystem, fileSystem, itemsManager, settingsManager, imageFilesManager, searchString, searchOptions)
		{
			mRepositoriesContainer = repositoriesContainer;
		}

		public override bool CanSupplyItems(ICurrentStateService stateService)
		{
			// string.Equals matches ordinally, so a search string that differs only in case or
			// whitespace does not count as the current search.
			return stateService.ItemsMode == ItemsSupplyMode.SearchInAllFolders
				   && string.Equals(stateService.ItemsSearchString, mSearchString);
		}

		protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
		{
			SupplyItemsAsync(subscription.CancellationToken)
				.CaptureContext()
				.OnError(ex => SupplyError(ex, subscription))
				.OnCanceled(() => CancelSupply(subscription))
				.WhenDone(() => EndSupply(subscription));
		}

		protected override void OnItemsSuppliesWhenCompleted()
		{
			mItemsContainerTasksManager.StartContainerTask(async (container, cancellation) =>
			{
				// ToArray takes a snapshot, so the loop and SetRepositories see the same fixed
				// list even if the container changes while awaiting.
				var repositories = mRepositoriesContainer.ToArray();

				SetRepositories(repositories);

				foreach (var repository in repositories)
				{
					// Cancellation is checked before each repository, so stopping takes effect
					// between repositories and also through the token passed down.
					cancellation.ThrowIfCancellationRequested();

					await ResupplyItemsFromRepositoryAndSubrepositoriesAsync(repository.DirectoryPath, cancellation).ConfigureAwait(false);
				}
			}, "Error while modifying ItemsContainer!");
		}

		private Task SupplyItemsAsync(CancellationToken cancellation)
		{
			return Task.Run(async () =>
				{
					var repositories = mRepositoriesContainer.ToArray();

					SetRepositories(repositories);

					// Repositories are visited one after another rather than in parallel, because
					// each await finishes before the next begins.
					foreach (var repository in repositories)
					{
						cancellation.ThrowIfCancellationRequested();

						await SupplyItemsFromRepositoryAndSubrepositoriesAsync(repository.DirectoryPath, cancellation).ConfigureAwait(false);
					}
				});
		}
	}
}
