/*
 * Workspace event for a merge of two items, carrying a description of the source and one of the
 * target. ItemsMergedWorkspaceEventItemInfo holds each side's numeric ID, GUID string, path and
 * description. Both classes have a parameterless constructor and public setters, so they can be
 * filled property by property.
 */
using System;

namespace Connecter
{
	public sealed class ItemsMergedWorkspaceEvent : IWorkspaceEvent
	{
		public ItemsMergedWorkspaceEventItemInfo SourceItemInfo { get; set; }
		public ItemsMergedWorkspaceEventItemInfo TargetItemInfo { get; set; }

		public ItemsMergedWorkspaceEvent()
		{

		}

		public ItemsMergedWorkspaceEvent(ItemsMergedWorkspaceEventItemInfo sourceItemInfo, ItemsMergedWorkspaceEventItemInfo targetItemInfo)
		{
			SourceItemInfo = sourceItemInfo;
			TargetItemInfo = targetItemInfo;
		}
	}

	public sealed class ItemsMergedWorkspaceEventItemInfo
	{
		/// <summary>
		/// Unlike WorkspaceEventItemInfo, this descriptor also carries the item's numeric ID.
		/// </summary>
		public long ID { get; set; }
		public string Guid { get; set; }
		public string FullPath { get; set; }
		public string Description { get; set; }

		public ItemsMergedWorkspaceEventItemInfo()
		{

		}

		public ItemsMergedWorkspaceEventItemInfo(long id, string guid, string fullPath, string description)
		{
			ID = id;
			Guid = guid;
			FullPath = fullPath;
			Description = description;
		}
	}
}
