/*
 * Handles drag and drop for a group. A drop is accepted whenever the data carries item
 * collections, and completing it asks the parent to move them here when any of them currently sits
 * outside this group.
 */
using System.Windows;
using Connecter;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using System.Linq;
using System;

namespace Connecter.ViewModels.Collections
{
	partial class ItemCollectionsGroupViewModel
	{
		protected override bool CanEnterDropMode(DataObject data)
		{
			return CanCompleteDrop(data);
		}

		protected override bool CanCompleteDrop(DataObject data)
		{
			return data.ContainsItemsCollections();
		}

		protected override void EnterDropMode(DataObject data)
		{
			var collections = data.GetItemsCollections();

			// Feedback shows if any dropped collection has no group or a different group, compared
			// by reference. When the collections cannot be read, feedback shows anyway.
			if(collections != null)
				ShowDropForFeedbackView = collections.Any(c => c.IsNotInGroup() || ReferenceEquals(c.Group, Group) == false);
			else
				ShowDropForFeedbackView = true;
		}

		protected override void CompleteDrop(DataObject data)
		{
			try
			{
				var collections = data.GetItemsCollections();

				if(collections != null)
				{
					var toBeMoved = collections.Where(c => c.IsNotInGroup() || ReferenceEquals(c.Group, Group) == false).ToArray();
					if(toBeMoved.Any())
						mParent.MoveCollectionsToGroup(this, collections);
				}
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while completing drop for items collection");
				PopupNotificationsQueue.PushErrorNotification("Error while completing drop");
			}
		}
	}
}
