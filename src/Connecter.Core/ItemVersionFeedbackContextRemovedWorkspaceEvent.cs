/*
 * A workspace event recording that a feedback context was removed from an item version. It carries
 * the version guid and the removed context's guid and type.
 */
using System;

namespace Connecter
{
    public class ItemVersionFeedbackContextRemovedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>
        /// Built the same way as the added event: the guid and type come from the entity, and the
        /// version guid from the caller.
        /// </summary>
        public static ItemVersionFeedbackContextRemovedWorkspaceEvent ForEntity(Guid versionGuid, Components.Feedback.VersionFeedbackContextEntity entity)
        {
            return new ItemVersionFeedbackContextRemovedWorkspaceEvent(versionGuid, entity.Guid, entity.Type);
        }

        public Guid VersionGuid { get; set; }
        public Guid ContextGuid { get; set; }
        public Components.Feedback.FeedbackContextType Type { get; set; }

        public ItemVersionFeedbackContextRemovedWorkspaceEvent(Guid versionGuid, Guid contextGuid, Components.Feedback.FeedbackContextType type)
        {
            VersionGuid = versionGuid;
            ContextGuid = contextGuid;
            Type = type;
        }
    }
}
