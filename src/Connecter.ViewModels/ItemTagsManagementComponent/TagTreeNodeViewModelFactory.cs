/*
 * Builds view-model trees from a flat set of tags. Each call wraps each tag and all of its
 * ancestors exactly once through a dictionary local to that call, attaches each node to its parent
 * node and expands the parent. Both entry points return only the wrapped nodes whose IsRoot is
 * true. The search variant also records where the search text occurs in each wrapped name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal static class TagTreeNodeViewModelFactory
    {
        public static IEnumerable<TagTreeNodeViewModel> Create(TagsTreeViewModel treeView, IEnumerable<ITag> tags)
        {
            var tagVMMap = new Dictionary<ITag, TagTreeNodeViewModel>();

            foreach (var t in tags)
            {
                WrapTagAndAncestors(treeView, t, string.Empty, tagVMMap);
            }

            // Return only root tags
            return tagVMMap.Values.Where(vm => vm.IsRoot).ToArray();
        }

        public static IEnumerable<TagTreeNodeViewModel> CreateAsTreeViewForSearch(TagsTreeViewModel treeView, string searchString, IEnumerable<SupplyResult<ITag>> searchResults)
        {
            var tagVMMap = new Dictionary<ITag, TagTreeNodeViewModel>();

            foreach (var tag in searchResults.Select(r => r.Result))
            {
                WrapTagAndAncestors(treeView, tag, searchString, tagVMMap);
            }

            // Return only root tags
            return tagVMMap.Values.Where(vm => vm.IsRoot).ToArray();
        }

        /// <summary>
        /// Example: for C under B under A, wrapping C creates C and recurses to B, then to A. A has
        /// no parent and returns, A adds and expands B, and B adds and expands C. Wrapping B later
        /// finds it in the map but still walks up, and AddChild ignores the existing link.
        /// </summary>
        private static TagTreeNodeViewModel WrapTagAndAncestors(TagsTreeViewModel treeView, ITag tag, string searchString, Dictionary<ITag, TagTreeNodeViewModel> tagViewModelsDictionary)
        {
            TagTreeNodeViewModel tagVM = null;

            if (!tagViewModelsDictionary.TryGetValue(tag, out tagVM))
            {
                // Without a search string, null is passed rather than TextSelectionRange.None.
                var highlightRange = StringUtil.IsNullOrEmpty(searchString) ? null : GetTextSeletions(tag, searchString);
                tagVM = new TagTreeNodeViewModel(treeView, tag, highlightRange);

                tagViewModelsDictionary.Add(tag, tagVM);
            }

            // Ancestors reached this way also get a range computed, which is None when their own
            // name lacks the search text.
            if (tag.HasParent())
            {
                // Wrap the parent as well
                var parent = WrapTagAndAncestors(treeView, tag.Parent, searchString, tagViewModelsDictionary);
                parent.AddChild(tagVM);
                parent.Expand();

            }

            return tagVM;
        }

        private static TextSelectionRange GetTextSeletions(ITag tag, string searchString)
        {
            // Case-insensitive first match: the name "Project Alpha" searched with "alpha" gives
            // index 8 and length 5. No match gives TextSelectionRange.None.
            var index = tag.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase);

            if (index >= 0)
            {
                return new TextSelectionRange(index, searchString.Length);
            }

            return TextSelectionRange.None;
        }
    }
}
