using System;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
    /// <summary>
    /// Raised when a comment is added to a version; stored with the version's activity history.
    /// </summary>
    public class ItemVersionCommentAddedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid VersionGuid { get; set; }
        public Guid CommentGuid { get; set; }
        public VersionPublisher Publisher { get; set; }
        public DateTime Timestamp { get; set; }
        public string Text { get; set; }

        public ItemVersionCommentAddedWorkspaceEvent()
        {
        }

        /// <summary>
        /// The event takes the comment's own publisher and timestamp.
        /// </summary>
        public static ItemVersionCommentAddedWorkspaceEvent FromVersion(VersionEntity version, VersionCommentEntity comment)
        {
            return new ItemVersionCommentAddedWorkspaceEvent
            {
                ItemGuid = version.ItemGuid,
                VersionGuid = version.Guid,
                CommentGuid = comment.Guid,
                Publisher = comment.Publisher,
                Timestamp = comment.Timestamp,
                Text = comment.Text
            };
        }
    }

    /// <summary>
    /// Raised when a version gets a status (or its status in a workflow changes).
    /// </summary>
    public class ItemVersionStatusesChangedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid VersionGuid { get; set; }
        public VersionPublisher Publisher { get; set; }
        public DateTime Timestamp { get; set; }
        public ItemVersionStatusDetails StatusDetails { get; set; }

        public ItemVersionStatusesChangedWorkspaceEvent()
        {
        }

        public static ItemVersionStatusesChangedWorkspaceEvent FromVersion(VersionEntity version, VersionStatusEntity status)
        {
            return new ItemVersionStatusesChangedWorkspaceEvent
            {
                ItemGuid = version.ItemGuid,
                VersionGuid = version.Guid,
                Publisher = status.Publisher,
                Timestamp = status.Timestamp,
                StatusDetails = ItemVersionStatusDetails.From(status)
            };
        }
    }

    /// <summary>
    /// Raised when the status of a version in a workflow is removed.
    /// </summary>
    public class ItemVersionStatusRemovedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }
        public Guid VersionGuid { get; set; }
        public VersionPublisher Publisher { get; set; }
        public DateTime Timestamp { get; set; }
        public string WorkflowName { get; set; }
        public ItemVersionStatusDetails StatusDetails { get; set; }

        public ItemVersionStatusRemovedWorkspaceEvent()
        {
        }

        public static ItemVersionStatusRemovedWorkspaceEvent FromVersion(VersionEntity version, VersionStatusEntity status)
        {
            return new ItemVersionStatusRemovedWorkspaceEvent
            {
                ItemGuid = version.ItemGuid,
                VersionGuid = version.Guid,
                Publisher = status.Publisher,
                Timestamp = status.Timestamp,
                WorkflowName = status.WorkflowName,
                StatusDetails = ItemVersionStatusDetails.From(status)
            };
        }
    }

    /// <summary>
    /// The status a version event names, kept by value so the event can be stored and read back.
    /// </summary>
    public class ItemVersionStatusDetails
    {
        public string WorkflowName { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }

        public static ItemVersionStatusDetails From(VersionStatusEntity status)
        {
            return new ItemVersionStatusDetails { WorkflowName = status.WorkflowName, Name = status.Name, Color = status.Color };
        }

        public Status CreateStatus()
        {
            return new Status(WorkflowName, Name, StringUtil.ToColor(Color));
        }
    }
}
