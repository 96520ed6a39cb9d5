/*
 * Restores a saved dynamic subset into the shared current state. ExecuteAsync switches on the
 * subset's source type and first awaits any lookup the type needs, which is tags by ID or a
 * repository by directory path. It then posts a single batch of changes through
 * mCurrentStateService.SendWorkAsync. Each batch sets the source-specific selection and search
 * mode, then stacking settings, item filter states, additional filter settings and sorting state,
 * all taken from the same subset. Lookups use ConfigureAwait(false), so only the posted batches
 * change state.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items.DynamicSubsets
{
    /// <summary>
    /// One instance activates the single subset carried by its params object; the collaborators
    /// only receive state and are never read back.
    /// </summary>
    internal class ActivateDynamicSubsetAction
    {
        private readonly IRootTagsContainer mRootTagsContainer;
        private readonly IItemsSortingManager mItemsSortersManager;
        private readonly IItemsFiltersManager mItemsFiltersManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IAdditionalItemsFiltersSettings mAdditionalItemsFiltersSettings;
        /// <summary>
        /// The subset comes from here on every access through the DynamicSubset property below, so
        /// the posted lambdas read it when they run.
        /// </summary>
        private readonly ActivateDynamicSubsetActionParams mParams;

        public ActivateDynamicSubsetAction(IRootTagsContainer rootTagsContainer, 
                                           IItemsSortingManager itemsSortersManager, 
                                           IItemsFiltersManager itemsFiltersManager, 
                                           ICurrentStateService currentStateService,
                                           IRepositoriesManager repositoriesManager,
                                           IAdditionalItemsFiltersSettings additionalItemsFiltersSettings, 
                                           ActivateDynamicSubsetActionParams prms)
        {
            mRootTagsContainer = rootTagsContainer;
            mItemsSortersManager = itemsSortersManager;
            mItemsFiltersManager = itemsFiltersManager;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mAdditionalItemsFiltersSettings = additionalItemsFiltersSettings;
            mParams = prms;
        }

        /// <summary>
        /// Expression-bodied, so nothing is cached; each use re-reads mParams.DynamicSubset.
        /// </summary>
        DynamicSubset DynamicSubset => mParams.DynamicSubset;

        /// <summary>
        /// Returns true for every listed source type, even when a tags lookup finds nothing and no
        /// state changes; false only for a type value outside the switch.
        /// </summary>
        public async Task<bool> ExecuteAsync()
        {
            var source = DynamicSubset.Source;

            switch (source.Type)
            {
                case DynamicSubsetType.Tags:

                    // The lookup is awaited before SendWorkAsync, so the posted work holds only
                    // plain assignments and no awaits.
                    var selectedTags = await mRootTagsContainer.GetTagsByIDsAsync(source.TagIDs()).ConfigureAwait(false);

                    // An empty result skips the whole batch, so the previous selection, search
                    // mode, filters and sorting all stay in place.
                    if (selectedTags.Any())
                        await mCurrentStateService.SendWorkAsync(() =>
                        {
                            // The tag selection is set before search mode is entered, and search
                            // mode uses the saved search string and supply mode.
                            mCurrentStateService.TagsSelection.SetSelectedTags(selectedTags);
                            mCurrentStateService.EnterItemsSearchMode(source.SearchString(), source.SupplyMode());
                            mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;
                            // Applies only to this tags case; the other cases leave
                            // IntersectTags as it was.
                            mCurrentStateService.IntersectTags = source.IntersectTags();

                            // These three restores close every case, so filter, additional-filter
                            // and sorting state follow the subset whatever its source type.
                            mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                            mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                            mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                        }).ConfigureAwait(false);

                    return true;

                // No tags or repository are set here; only search mode and the shared settings
                // change.
                case DynamicSubsetType.SearchInAllTags:

                    await mCurrentStateService.SendWorkAsync(() =>
                    {
                        mCurrentStateService.EnterItemsSearchMode(source.SearchString(), source.SupplyMode());
                        mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;

                        mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                        mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                        mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                    }).ConfigureAwait(false);

                    return true;

                case DynamicSubsetType.SearchInSelectedFolder:

                    // The repository is resolved from the stored directory path before the work is
                    // posted, and it is then assigned inside the batch.
                    var repository = await mRepositoriesManager.GetRepositoryAsync(source.DirectoryPath()).ConfigureAwait(false);
                    await mCurrentStateService.SendWorkAsync(() =>
                    {
                        mCurrentStateService.SelectedRepository = repository;
                        mCurrentStateService.EnterItemsSearchMode(source.SearchString(), source.SupplyMode());
                        mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;

                        mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                        mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                        mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                    }).ConfigureAwait(false);

                    return true;

                // Unlike SearchInSelectedFolder, this case selects the repository without entering a
                // search mode, so the current mode stays as it was.
                case DynamicSubsetType.Directory:

                    // A new name is needed because all switch sections share one scope, which
                    // already holds `repository`.
                    var subsetRepository = await mRepositoriesManager.GetRepositoryAsync(source.DirectoryPath()).ConfigureAwait(false);
                    await mCurrentStateService.SendWorkAsync(() =>
                    {
                        mCurrentStateService.SelectedRepository = subsetRepository;
                        mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;

                        mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                        mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                        mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                    }).ConfigureAwait(false);

                    return true;

                // This body matches SearchInAllTags line for line; neither a repository nor a tag
                // selection is touched.
                case DynamicSubsetType.SearchInAllFolders:

                    await mCurrentStateService.SendWorkAsync(() =>
                    {
                        mCurrentStateService.EnterItemsSearchMode(source.SearchString(), source.SupplyMode());
                        mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;

                        mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                        mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                        mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                    }).ConfigureAwait(false);

                    return true;

                case DynamicSubsetType.SearchInSelectedTags:

                    // The name differs from selectedTags for the same shared-scope reason as
                    // subsetRepository.
                    var selTags = await mRootTagsContainer.GetTagsByIDsAsync(source.TagIDs()).ConfigureAwait(false);

                    // Same rule as the tags case: with no resolvable tags nothing is restored,
                    // but true is still returned.
                    if (selTags.Any())
                        await mCurrentStateService.SendWorkAsync(() =>
                        {
                            // Unlike the Tags case, this batch never sets IntersectTags.
                            mCurrentStateService.TagsSelection.SetSelectedTags(selTags);
                            mCurrentStateService.EnterItemsSearchMode(source.SearchString(), source.SupplyMode());
                            mCurrentStateService.StackingSettings = DynamicSubset.StackingSettings;

                            mItemsFiltersManager.ItemsFilters.SetStates(DynamicSubset.ItemsFilterStates);
                            mAdditionalItemsFiltersSettings.SetState(DynamicSubset.AdditionalItemsFiltersSettings);
                            mItemsSortersManager.SetState(DynamicSubset.ItemSortingState);

                        }).ConfigureAwait(false);
                    return true;
            }

            // Reached only for type values with no case above; in that path no lookup runs and no
            // state is posted.
            return false;
        }
    }
}
