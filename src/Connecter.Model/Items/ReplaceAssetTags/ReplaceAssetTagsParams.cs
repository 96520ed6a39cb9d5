/*
 * Holds the tags and items for one run. The sequences are stored as passed, not materialized, so a
 * lazy query re-runs on every enumeration.
 */
namespace Connecter.Model.Items.ReplaceAssetTags
{
    using System.Collections.Generic;
    using Connecter.Model.BusinessObjects;

    internal class ReplaceAssetTagsParams
    {
        public ReplaceAssetTagsParams(IEnumerable<ITag> tags, IEnumerable<IBaseItem> items)
        {
            this.Tags = tags;
            this.Items = items;
        }

        public IEnumerable<ITag> Tags { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }
    }
}
