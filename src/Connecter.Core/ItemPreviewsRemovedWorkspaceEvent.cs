/*
 * Describes previews removed from one item, which is named by a GUID string and a full path, with
 * one PreviewInfo for each removed preview. The single-preview constructor wraps its argument in a
 * one-element array and forwards to the array constructor.
 */
using System;
using Newtonsoft.Json;

namespace Connecter
{   
    public sealed class ItemPreviewsRemovedWorkspaceEvent : IWorkspaceEvent        
    {
        public string ItemGuid { get; set; }

        public string ItemFullPath { get; set; }

        public PreviewInfo[] Previews { get; set; }

        public ItemPreviewsRemovedWorkspaceEvent()
        {
        }

        public ItemPreviewsRemovedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewInfo preview)
            : this(itemGuid, itemFullPath, new[] { preview })
        {
        }

        public ItemPreviewsRemovedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewInfo[] previews)
        {
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            Previews = previews;
        }
	}

    /// <summary>
    /// PreviewInfo cannot change after construction: its setters are private, and the Guid argument
    /// is kept as a string.
    /// </summary>
    public sealed class PreviewInfo
    {
        public long ID { get; private set; }

        public string Guid { get; private set; }

        public string FullPath { get; private set; }

        public PreviewInfo(long id, Guid guid, string fullPath)
        {
            ID = id;
            Guid = guid.ToString();
            FullPath = fullPath;
        }
    }
}
