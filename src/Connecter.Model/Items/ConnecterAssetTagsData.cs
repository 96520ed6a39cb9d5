/*
 * Holds the tags gathered from a group of items under a fixed key. FromAssets merges the tags of
 * every item, drops duplicates and copies the result into an array.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
    internal class ConnecterAssetTagsData
    {
        public const string Key = "ConnecterAssetTagsData";

        public static ConnecterAssetTagsData FromAssets(IEnumerable<IBaseItem> items)
        {
            return new ConnecterAssetTagsData(items.SelectMany(i => i.GetTags()).Distinct().ToArray());
        }

        public IEnumerable<ITag> Tags { get; private set; }

        public ConnecterAssetTagsData(IEnumerable<ITag> tags)
        {
            Tags = tags;
        }
    }
}
