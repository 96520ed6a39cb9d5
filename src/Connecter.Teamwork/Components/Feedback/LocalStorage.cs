/*
 * Holds the deserialized feedback storage registry and finds the entry that matches a feedback
 * target.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    internal class LocalStorage
    {
        public List<LocalStorageEntry> Entries = new List<LocalStorageEntry>();

        public LocalStorageEntry FindEntryForTarget(FeedbackTarget target)
        {
            switch (target.Type)
            {
                case FeedbackTargetType.Item:
                {
                    LocalStorageEntry entry = null;
                    var item = target.Item;
                    // Catalogued items match by Guid first. If that finds nothing, or the item is
                    // not catalogued, the lookup falls back to the item's file path.
                    if (item.IsCatalogued)
                        entry = Entries.FirstOrDefault(e => e.EntityGuid == item.Guid);
                    if (entry == null)
                        entry = Entries.FirstOrDefault(e => e.EntityFilePath == item.FilePath);
                    return entry;
                }
                case FeedbackTargetType.ItemVersion:
                    return Entries.FirstOrDefault(e => e.EntityGuid == target.VersionDetails.Guid);
                // Any other target type has no entry.
                default:
                    return null;
            }
        }
    }
}
