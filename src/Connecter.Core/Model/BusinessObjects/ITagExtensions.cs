/*
 * Adds read-only query helpers over ITag trees. They cover name lookups among direct children or
 * across whole hierarchies, parent and level checks, and resolution of color, icon and show-files
 * settings inherited from ancestors marked ApplyOnChildren. The helpers read the tree through
 * Children, Parent, GetTaggedItems and the Ancestors, Descendants and
 * DescendantsAndSelfBreadthFirst enumerations. None of them modify the tree. The async variants
 * only move the synchronous search onto the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
    public static class ITagExtensions
    {
        //METHODS

        public static ITag GetChildByName(this ITag tag, string name, bool ignoreCase)
        {
            // Only direct children are searched. With ignoreCase, the comparison is ordinal and
            // case-insensitive; otherwise string.Equals compares ordinally with case. So "Wood"
            // and "wood" match only with ignoreCase.
            if (ignoreCase)
                return tag.Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

            return tag.Children.FirstOrDefault(c => string.Equals(c.Name, name));
        }

        public static bool HasParent(this ITag tag)
        {
            return tag.Parent != null;
        }

        public static Guid GetParentGuid(this ITag tag)
        {
            if (tag.Parent != null)
                return tag.Parent.Guid;

            return Guid.Empty;
        }

        public static bool IsFromSameLevelAs(this ITag tag, ITag other)
        {
            ITag parent = tag.Parent;
            // Two parentless tags count as the same level. Otherwise the answer comes from the
            // parent's Equals, not from reference identity.
            if (parent == null)
                return other.Parent == null;

            return parent.Equals(other.Parent);
        }

        public static bool HasChildrenWithAssignedColor(this ITag tag)
        {
            return tag.Descendants().Any(t => t.Color != null);
        }

        public static bool HasChildrenWithAssignedIcon(this ITag tag)
        {
            return tag.Descendants().Any(t => t.Icon != null);
        }

        public static TagColor GetParentColorWithApplyOnChildren(this ITag tag)
        {
            // Returns the first ancestor, in the order Ancestors yields, whose color is set and
            // flagged ApplyOnChildren. An ancestor with a color that is not so flagged is skipped
            // rather than ending the search.
            ITag parent = tag.Ancestors().FirstOrDefault(a => a.Color != null && a.Color.ApplyOnChildren);
            if (parent != null)
                return parent.Color;

            return null;
        }

        public static TagIcon GetParentIconWithApplyOnChildren(this ITag tag)
        {
            ITag parent = tag.Ancestors().FirstOrDefault(a => a.Icon != null && a.Icon.ApplyOnChildren);
            if (parent != null)
                return parent.Icon;

            return null;
        }

        public static bool ContainsItem(this ITag tag, IBaseItem item)
        {
            return tag.GetTaggedItems().Any(i => i.Equals(item));
        }

        public static bool HasTaggedItems(this ITag tag)
        {
            return tag.GetTaggedItems().Any();
        }

        public static IEnumerable<ITag> FindCommonAncestors(this IEnumerable<ITag> tags)
        {
            // Keeps each tag that has no ancestor among the input. For input A, A > B and C, B is
            // dropped because A is in the set, leaving A and C. A topmost selected tag is never
            // removed, so the result does not depend on input order.
            HashSet<ITag> results = tags.ToHashSet();

            foreach (ITag tag in tags)
            {
                var ancestors = tag.Ancestors();

                if (ancestors.Any(results.Contains))
                    results.Remove(tag);
            }

            return results;
        }

        public static ShowFilesInSubtagsData GetParentShowFilesInSubtagsDataWithApplyOnSubfolders(this ITag tag)
        {
            ITag parent = tag.Ancestors().FirstOrDefault(t => t.ShowFilesInSubtags.ApplyOnChildren);
            if (parent != null)
                return parent.ShowFilesInSubtags;

            return null;
        }

        public static ShowFilesInSubtagsData GetShowFilesInSubtagsDataToUseWhenSupplying(this ITag tag)
        {
            // Only a tag whose own data equals ShowFilesInSubtagsData.Default looks for an
            // inherited value. If the tag has its own setting, or no ancestor has ApplyOnChildren
            // set, the tag's own data is returned.
            if (tag.ShowFilesInSubtags == ShowFilesInSubtagsData.Default)
            {
                ShowFilesInSubtagsData data = GetParentShowFilesInSubtagsDataWithApplyOnSubfolders(tag);
                if (data != null)
                    return data;
            }

            return tag.ShowFilesInSubtags;
        }

        public static bool IsDescendantOf(this ITag tag, ITag parent)
        {
            // Enumerates the whole subtree of parent, so the cost grows with the size of that
            // subtree.
            return parent.Descendants().Contains(tag);
        }

        //TAG ENUMERABLE

        public static bool ExistsTagWithName(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            IEnumerable<ITag> tagsInRoots = tags.DescendantsAndSelfBreadthFirst();

            if (ignoreCase)
                return tagsInRoots.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

            return tagsInRoots.Any(t => string.Equals(t.Name, name));
        }

        public static ITag FindTagByName(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            // Searches the given tags and all their descendants in the order
            // DescendantsAndSelfBreadthFirst yields. Returns the first match, or null if there is
            // none.
            IEnumerable<ITag> tagsInRoots = tags.DescendantsAndSelfBreadthFirst();

            if (ignoreCase)
                return tagsInRoots.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

            return tagsInRoots.FirstOrDefault(t => string.Equals(t.Name, name));
        }

        public static Task<bool> ExistsTagWithNameAsync(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            // Task.Run enumerates tags on a thread-pool thread, so the collection must not change
            // while the task runs.
            return Task.Run(() => ExistsTagWithName(tags, name, ignoreCase));
        }

        public static Task<ITag> FindTagByNameAsync(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            return Task.Run(() => FindTagByName(tags, name, ignoreCase));
        }
    }
}
