/*
 * Turns feedback-comment workspace events into version activities: each method passes the registry
 * a publisher converted from the event's user, the event timestamp, a fixed activity-type string
 * and the event itself.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.BusinessObjects
{
  public static class IVersionActivityRegistryExtensions
  {
    public static void AddRepliedEvent(this IVersionActivityRegistry registry, ItemVersionFeedbackCommentReplyAddedWorkspaceEvent repliedEvent)
    {
      registry.AddActivity(repliedEvent.Author.ToVersionPublisher(), repliedEvent.Timestamp, "ItemVersionFeedbackCommentReplyAdded", repliedEvent);
    }

    public static void AddFeedbackCommentAddedEvent(this IVersionActivityRegistry registry, ItemVersionFeedbackCommentAddedWorkspaceEvent commentAddedEvent)
    {
      registry.AddActivity(commentAddedEvent.Author.ToVersionPublisher(), commentAddedEvent.Timestamp, "ItemVersionFeedbackCommentAdded", commentAddedEvent);
    }

    /// <summary>
    /// Unlike the two comment events, the publisher here comes from the event's User rather than
    /// its Author.
    /// </summary>
    public static void AddStatusChangedEvent(this IVersionActivityRegistry registry, ItemVersionFeedbackCommentStatusChangedWorkspaceEvent statusChangedEvent)
    {
      registry.AddActivity(statusChangedEvent.User.ToVersionPublisher(), statusChangedEvent.Timestamp, "ItemVersionFeedbackCommentStatusChanged", statusChangedEvent);
    }
  }
}
