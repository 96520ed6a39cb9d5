/*
 * Name lookups over a tag hierarchy, searching each given tag and its descendants and comparing
 * names either ordinally with case or ignoring case. The async variants run the same synchronous
 * search inside a thread pool task.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class TagsExtensions
    {
        public static bool ExistsTagWithName(this IEnumerable<ITag> tags, string name,
            bool ignoreCase)
        {
            var allTags = tags.DescendantsAndSelfBreadthFirst();

            // With ignoreCase false, "Wood" and "wood" differ; with true they match.
            if (ignoreCase)
            {
                return allTags.Any(t => string.Equals(t.Name, name, System.StringComparison.OrdinalIgnoreCase));
            }

            return allTags.Any(t => string.Equals(t.Name, name));
        }

        public static ITag FindTagByName(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            // Returns the first match in traversal order, or null when no tag has the name.
            var allTags = tags.DescendantsAndSelfBreadthFirst();

            if (ignoreCase)
            {
                return allTags.FirstOrDefault(t => string.Equals(t.Name, name, System.StringComparison.OrdinalIgnoreCase));
            }

            return allTags.FirstOrDefault(t => string.Equals(t.Name, name));
        }

        public static Task<bool> ExistsTagWithNameAsync(this IEnumerable<ITag> tags, string name,
            bool ignoreCase)
        {
            // Task.Run moves the whole traversal onto a pool thread, so the tags sequence is
            // enumerated there rather than on the caller's thread.
            return Task.Run(() => ExistsTagWithName(tags, name, ignoreCase));
        }

        public static Task<ITag> FindTagByNameAsync(this IEnumerable<ITag> tags, string name, bool ignoreCase)
        {
            return Task.Run(() => FindTagByName(tags, name, ignoreCase));
        }
    }
}
