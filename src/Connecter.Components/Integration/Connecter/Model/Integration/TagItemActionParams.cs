/*
 * Holds the inputs for TagItemAction: the item to tag, the tag GUIDs to apply, and whether the
 * item's existing tags are removed first.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Integration
{
    internal class TagItemActionParams
    {
        public IBaseItem Item { get; private set; }
        public Guid[] TagGuids { get; private set; }
        public bool ClearPreviousTags { get; private set; }

        public TagItemActionParams(IBaseItem item, Guid[] tagGuids, bool clearPreviousTags)
        {
            Item = item;
            TagGuids = tagGuids;
            ClearPreviousTags = clearPreviousTags;
        }
    }
}
