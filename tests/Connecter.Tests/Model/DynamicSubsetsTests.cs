using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Items.DynamicSubsets;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// A saved view (dynamic subset) activated through the exported dynamic subsets manager.
    /// </summary>
    public class DynamicSubsetsTests
    {
        [Fact]
        public async Task ActivatingASavedSearchInAllFoldersRunsTheSearchAndRestoresTheSavedView()
        {
            var state = new Mock<ICurrentStateService>();
            state.Setup(s => s.SendWorkAsync(It.IsAny<Action>(), It.IsAny<DispatcherPriority>()))
                .Returns((Action work, DispatcherPriority p) => { work(); return Task.CompletedTask; });

            var filterGroup = new Mock<IItemsFiltersPluginGroup>();
            var filters = new Mock<IItemsFiltersManager>();
            filters.Setup(f => f.ItemsFilters).Returns(new[] { filterGroup.Object });
            var sorting = new Mock<IItemsSortingManager>();
            var additional = new Mock<IAdditionalItemsFiltersSettings>();

            // Tags and folders are not needed for this subset (and cannot be mocked under Mono: tags
            // and the repositories manager name WPF colours).
            var manager = new DynamicSubsetsManager(null, filters.Object, state.Object,
                null, sorting.Object, new Mock<IWorkspaceServiceProvider>().Object, additional.Object,
                new DynamicSubsetsContainer());

            var stacking = new StackingSettings(true, true, false, false, false, false);
            var sorter = new SorterState("name", SortMode.Ascending);
            var filterStates = new ItemsFilterState[0];
            var subset = new DynamicSubset(1, "chairs", 0, new SearchInAllFoldersDynamicSubsetSource("chair"), stacking,
                new ItemSortingState(true, sorter), filterStates, new AdditionalItemsFiltersSettingsState { ShowHiddenItems = true });

            Assert.True(await manager.ActivateSubsetAsync(subset));

            state.Verify(s => s.EnterItemsSearchMode("chair", ItemsSupplyMode.SearchInAllFolders));
            state.VerifySet(s => s.StackingSettings = stacking);
            filterGroup.Verify(g => g.SetFilterStates(filterStates));
            sorting.VerifySet(s => s.GroupByType = true);
            sorting.Verify(s => s.ActivateSorter(sorter));
            additional.VerifySet(a => a.ShowHiddenItems = true);
        }
    }
}
