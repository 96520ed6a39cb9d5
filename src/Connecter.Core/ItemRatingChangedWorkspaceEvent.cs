/*
 * Workspace event for a rating change on one item, holding its path, its GUID, and the old and new
 * ratings.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public sealed class ItemRatingChangedWorkspaceEvent : IWorkspaceEvent
	{
		public string ItemGuid { get; set; }
		public string ItemFullPath { get; set; }
		public ItemRating OldRating { get; set; }
		public ItemRating NewRating { get; set; }

		public ItemRatingChangedWorkspaceEvent()
		{

		}

		/// <summary>
		/// The path comes before the GUID here, unlike in ItemChangedWorkspaceEvent. The Guid is
		/// converted with ToString() and passed to the string overload.
		/// </summary>
		public ItemRatingChangedWorkspaceEvent(string itemFullPath, Guid itemGuid, ItemRating oldRating, ItemRating newRating)
			: this(itemFullPath, itemGuid.ToString(), oldRating, newRating)
		{

		}

		public ItemRatingChangedWorkspaceEvent(string itemFullPath, string itemGuid, ItemRating oldRating, ItemRating newRating)
		{
			ItemFullPath = itemFullPath;
			ItemGuid = itemGuid;

			OldRating = oldRating;
			NewRating = newRating;
		}
	}
}
