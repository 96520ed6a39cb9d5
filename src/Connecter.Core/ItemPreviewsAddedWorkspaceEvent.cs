/*
 * Workspace event for previews added to one item. Every parameterised constructor ends at the
 * string-GUID array overload, which stores the previews and derives PreviewFullPaths from them,
 * index for index.
 */
using System;
using System.Linq;

namespace Connecter
{
	public sealed class ItemPreviewsAddedWorkspaceEvent : IWorkspaceEvent
	{
		public string ItemGuid { get; set; }
		public string ItemFullPath { get; set; }

		public string[] PreviewFullPaths { get; set; }
		public NewPreviewInfo[] Previews { get; set; }

		public ItemPreviewsAddedWorkspaceEvent()
		{

		}

		public ItemPreviewsAddedWorkspaceEvent(Guid itemGuid, string itemFullPath, NewPreviewInfo preview)
			: this(itemGuid, itemFullPath, new[] { preview })
		{

		}

		public ItemPreviewsAddedWorkspaceEvent(string itemGuid, string itemFullPath, NewPreviewInfo preview)
			: this(itemGuid, itemFullPath, new[] { preview })
		{

		}

		public ItemPreviewsAddedWorkspaceEvent(Guid itemGuid, string itemFullPath, NewPreviewInfo[] previews)
			: this(itemGuid.ToString(), itemFullPath, previews)
		{
		}

		public ItemPreviewsAddedWorkspaceEvent(string itemGuid, string itemFullPath, NewPreviewInfo[] previews)
		{
			ItemGuid = itemGuid;
			ItemFullPath = itemFullPath;

			Previews = previews;

			// Builds one path per preview in the same order. A null previews array throws here,
			// and so does a null element when its FullPath is read.
			PreviewFullPaths = previews.Select(p => p.FullPath).ToArray();
		}
	}
}
