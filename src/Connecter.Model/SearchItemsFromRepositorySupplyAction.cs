/*
 * Searches one repository together with its sub-repositories. It matches only in
 * SearchInSelectedFolder mode when the search string and the selected repository are the same.
 * OnSupplyItems runs the base class search and turns its result into an error, a cancel or the end
 * of the subscription. When a completed supply is reused, the search is rerun as a container task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using sybelio.Diagnostics;
using sybelio.IO;

using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    class SearchItemsFromRepositorySupplyAction : SearchItemsSupplyActionBase
    {
        /// <summary>
        /// The constructor cast needs the concrete Repository type; any other IRepository
        /// implementation throws InvalidCastException.
        /// </summary>
        readonly Repository mRepository;

        protected override bool IncludeChildRepositories
        {
            get
            {
                // A search in a folder always covers its child repositories.
                return true;
            }
        }

        public SearchItemsFromRepositorySupplyAction(IItemTypeSystem typeSystem, IFileSystem fileSystem,
            IItemsManager itemsManager, ISettingsManager settingsManager, 
            IRepository repository, IImageFilesManager imageFilesManager,
            string searchString, ItemsSearchOptions searchOptions)
            : base(typeSystem, fileSystem, itemsManager,
                settingsManager, imageFilesManager, searchString, searchOptions)
        {
            mRepository = (Repository)repository;

            SetRepositories(new [] { repository });
        }

        public override bool CanSupplyItems(ICurrentStateService stateService)
        {
            return
                stateService.ItemsMode == ItemsSupplyMode.SearchInSelectedFolder &&
                string.Equals(stateService.ItemsSearchString, mSearchString) &&
                mRepository.Equals(stateService.SelectedRepository);
        }

        protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            SupplyItemsFromRepositoryAndSubrepositoriesAsync(mRepository.DirectoryPath, subscription.CancellationToken)
                .CaptureContext()
                .OnError((Exception ex) =>
                {
                    SupplyError(ex, subscription);
                })
                .OnCanceled(() =>
                {
                    CancelSupply(subscription);
                })
                .WhenDone(() =>
                {
                    EndSupply(subscription);
                });
        }

        protected override void OnItemsSuppliesWhenCompleted()
        {
            mItemsContainerTasksManager.StartContainerTask(
                async (container, cancellation) =>
                {
                    // This uses the container task's cancellation token, not a subscription token,
                    // and errors are reported with the message given below.
                    await ResupplyItemsFromRepositoryAndSubrepositoriesAsync(mRepository.DirectoryPath, cancellation)
                    .ConfigureAwait(false);
                },
                "Error while modifying ItemsContainer!");
        }
    }
}
