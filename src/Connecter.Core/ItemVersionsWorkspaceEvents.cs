namespace Connecter
{
    using System;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Written from its callers (no part holds it): record of a version added to an item, read by
    /// the items synchronizer and the change notifications. Setters and the empty constructor let
    /// the events serializer rebuild it.
    /// </summary>
    public class ItemVersionsAddedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>
        /// Takes the item, the publisher and the file name from the stored version.
        /// </summary>
        public static ItemVersionsAddedWorkspaceEvent FromVersion(VersionEntity version)
        {
            return new ItemVersionsAddedWorkspaceEvent(version.ItemGuid, version.Publisher, version.FileName);
        }

        public Guid ItemGuid { get; set; }

        public VersionPublisher Publisher { get; set; }

        public string FileName { get; set; }

        public ItemVersionsAddedWorkspaceEvent()
        {
        }

        public ItemVersionsAddedWorkspaceEvent(Guid itemGuid, VersionPublisher publisher, string fileName)
        {
            this.ItemGuid = itemGuid;
            this.Publisher = publisher;
            this.FileName = fileName;
        }
    }

    /// <summary>
    /// Written from its callers (no part holds it): the item's versions were removed from version
    /// control.
    /// </summary>
    public class ItemVersionsRemovedWorkspaceEvent : IWorkspaceEvent
    {
        public Guid ItemGuid { get; set; }

        public ItemVersionsRemovedWorkspaceEvent()
        {
        }

        public ItemVersionsRemovedWorkspaceEvent(Guid itemGuid)
        {
            this.ItemGuid = itemGuid;
        }
    }
}
