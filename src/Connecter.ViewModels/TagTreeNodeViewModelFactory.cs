/*
 * Builds view models for the tag tree: root tags sorted by priority, or, for a search, each found
 * tag together with its chain of ancestors. The search path passes one dictionary keyed by tag
 * through every result, so an ancestor shared by several matches is wrapped once. Only the view
 * models reporting IsRoot are returned.
 */
namespace Connecter.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using sybelio.Collections;
    using Model;
    using Model.BusinessObjects;

    /// <summary>
    /// Use this class to create a tree of TagTreeViewModels, because it has to create parent view models first.
    /// </summary>
    internal static class TagTreeNodeViewModelFactory
    {
        public static IEnumerable<TagTreeNodeViewModel> CreateRootTags(TagsTreeViewModel treeView, ITreeAdapter<ITag> treeAdapter, IRootTagsContainer rootTagsContainer)
        {
            // ToArray builds the view models once, so enumerating the result again returns the
            // same instances instead of new ones.
            return rootTagsContainer.OrderBy(t => t.OrderingPriority).Select(t => new TagTreeNodeViewModel(treeView, t, treeAdapter)).ToArray();
        }

        public static IEnumerable<TagTreeNodeForSearchViewModel> CreateAsTreeViewForSearch(TagsTreeViewModel treeView, ITreeAdapter<ITag> treeAdapter, string searchString, IEnumerable<SupplyResult<ITag>> tagResults)
        {
            var tagViewModelsDictionary = new Dictionary<ITag, TagTreeNodeForSearchViewModel>();

            foreach (var tag in tagResults.Select(r => r.Result))
            {
                WrapTagAndAncestorsForSearch(treeView, treeAdapter, tag, searchString, tagViewModelsDictionary);
            }

            return tagViewModelsDictionary.Values.Where(vm => vm.IsRoot).ToArray();
        }

        private static TagTreeNodeForSearchViewModel WrapTagAndAncestorsForSearch(
            TagsTreeViewModel treeView,
            ITreeAdapter<ITag> treeAdapter,
            ITag tag,
            string searchString,
            Dictionary<ITag, TagTreeNodeForSearchViewModel> tagViewModelsDictionary)
        {
            TagTreeNodeForSearchViewModel viewModel = null;
            // If the tag was already wrapped, its view model is reused. For example, two matches
            // under parent P both attach to the same P view model.
            if (!tagViewModelsDictionary.TryGetValue(tag, out viewModel))
            {
                viewModel = new TagTreeNodeForSearchViewModel(treeView, tag, treeAdapter, searchString);
                tagViewModelsDictionary.Add(tag, viewModel);
            }

            if (tag.HasParent())
            {
                // The recursion climbs through Parent until HasParent is false, so every ancestor
                // up to the top is created and registered before the call returns.
                var parent = WrapTagAndAncestorsForSearch(treeView, treeAdapter, tag.Parent, searchString, tagViewModelsDictionary);
                parent.AddChild(viewModel);
            }

            return viewModel;
        }
    }
}
