/*
 * Wraps a single-tag request around the factory's batch CreateTags and returns its one result, the
 * created Tag plus whether it came from a cache.
 */
using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.Model
{
    public class TagCreationResult
    {
        public Tag Tag { get; private set; }

        public bool WasCached { get; private set; }

        public TagCreationResult(Tag tag, bool wasCached)
        {
            this.Tag = tag;
            this.WasCached = wasCached;
        }
    }

    public static class ITagFactoryExtensions
    {
        public static TagCreationResult CreateTag(this ITagFactory tagFactory, TagEntity entity, bool performFSChecks)
        {
            // First() takes the result for the one entity passed in; it throws
            // InvalidOperationException if the batch returns nothing.
            return tagFactory.CreateTags(new TagEntity[] { entity }, performFSChecks).First();
        }
    }
}
