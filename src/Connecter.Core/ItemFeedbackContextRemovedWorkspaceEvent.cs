/*
 * Workspace event announcing that a feedback context was removed from an item, identified by the
 * item Guid, context Guid and context type.
 */
using System;

namespace Connecter
{
	public class ItemFeedbackContextRemovedWorkspaceEvent : IWorkspaceEvent
	{
		/// <summary>
		/// The type is passed in separately rather than read from the entity.
		/// </summary>
		public static ItemFeedbackContextRemovedWorkspaceEvent ForEntity(Guid itemGuid, Components.Feedback.FeedbackContextType type, Components.Feedback.ItemFeedbackContextEntity entity)
		{
			return new ItemFeedbackContextRemovedWorkspaceEvent(itemGuid, entity.Guid, type);
		}

		public Guid ItemGuid
		{
			get;
			set;
		}

		public Guid ContextGuid
		{
			get;
			set;
		}

		public Components.Feedback.FeedbackContextType Type
		{
			get;
			set;
		}

		public ItemFeedbackContextRemovedWorkspaceEvent(Guid itemGuid, Guid contextGuid, Components.Feedback.FeedbackContextType type)
		{
			ItemGuid = itemGuid;
			ContextGuid = contextGuid;
			Type = type;
		}
	}
}
