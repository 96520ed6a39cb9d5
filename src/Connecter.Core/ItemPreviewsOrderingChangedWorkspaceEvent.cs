/*
 * Describes a change in the order of an item's previews. The item is named by a GUID string and a
 * full path, and each PreviewPositionChange records one preview's GUID with its old and new
 * position. All properties are settable, and the parameterless constructors leave them null or
 * zero until they are assigned.
 */
using System;
using Newtonsoft.Json;

namespace Connecter
{
    public class ItemPreviewsOrderingChangedWorkspaceEvent : IWorkspaceEvent           
    {
        public string ItemGuid { get; set; }

        public string ItemFullPath { get; set; }

        public PreviewPositionChange[] Changes { get; set; }

        public ItemPreviewsOrderingChangedWorkspaceEvent()
        {
        }

        public ItemPreviewsOrderingChangedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewPositionChange[] changes)
        {
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            Changes = changes;
        }

	}

    public sealed class PreviewPositionChange
    {
        public string PreviewGuid { get; set; }
        public int OldPosition { get; set; }
        public int NewPosition { get; set; }

        public PreviewPositionChange()
        {
        }

        public PreviewPositionChange(Guid guid, int oldPosition, int newPosition)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
            // The Guid is stored in its string form, to match the string-typed PreviewGuid
            // property.
            PreviewGuid = guid.ToString();
        }
    }
}
