using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Represents single version of item
    /// </summary>
    public class VersionEntity : RevisionEntityBase, IItemVersion, IVersionActivityRegistry
    {
        /// <summary>
        /// Creates new <see cref="VersionEntity"/>
        /// </summary>
        /// <param name="itemID"><see cref="ItemID"/></param>
        /// <param name="itemGuid"><see cref="ItemGuid"/></param>
        /// <param name="versionNumber"><see cref="VersionNumber"/></param>
        /// <param name="publisher"><see cref="Publisher"/></param>
        /// <param name="description"><see cref="Description"/></param>
        /// <param name="hash"><see cref="Hash"/></param>
        /// <param name="fileName"><see cref="FileName"/></param>
        /// <param name="fileSize"><see cref="FileSize"/></param>
        /// <returns>New version with parameters.</returns>
        public static VersionEntity Create(long itemID, Guid itemGuid, int versionNumber, VersionPublisher publisher, string description, SHA256Hash hash, string fileName, long fileSize)
        {
            // Each call makes a new Guid and stamps Timestamp with the UTC time. The private
            // constructor has already set Previews, Variants, Statuses and ActivityHistory to
            // empty lists.
            return new VersionEntity() {
                Guid = GuidGenerator.NewGuid(),
                ItemID = itemID,
                VersionNumber = versionNumber,
                ItemGuid = itemGuid,
                Publisher = publisher,
                Timestamp = DateTime.UtcNow,
                Description = description,
                Hash = hash,
                FileName = fileName,
                FileSize = fileSize
            };
        }

        /// <summary>
        /// Item's unique identifier. <see cref="ItemEntity"/>
        /// </summary>
        public long ItemID { get; private set; }

        /// <summary>
        /// Item's unique identifier. <see cref="ItemEntity"/>
        /// </summary>
        public Guid ItemGuid { get; private set; }

        /// <summary>
        /// Version's numbers starts from 1
        /// </summary>
        public int VersionNumber { get; private set; }

        /// <summary>
        /// Gets version previews for version
        /// </summary>
        public IList<VersionPreviewEntity> Previews
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets variant for version.
        /// </summary>
        public IList<VersionVariantEntity> Variants
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets version's statuses.
        /// </summary>
        public IList<VersionStatusEntity> Statuses
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets version's activity history.
        /// </summary>
        public IList<VersionActivityEntity> ActivityHistory
        {
            get;
            private set;
        }

        /// <summary>
        /// This exposes the same list instance as Previews, not a copy.
        /// </summary>
        IEnumerable<IRevisionPreview> IRevision.Previews
        {
            get
            {
                return Previews;
            }
        }

        FileName IRevision.FileName
        {
            get
            {
                // The name is stored as a plain string and only converted to a FileName when it is
                // read through IRevision.
                return StringUtil.ToFileName(FileName);
            }
        }

        RevisionType IRevisionDetails.RevisionType { get { return RevisionType.Version; } }

        /// <summary>
        /// Gets storage location for this version.
        /// </summary>
        public StorageLocation StorageLocation
        {
            get
            {
                return StorageLocation.RootFolder;
            }
        }

        /// <summary>
        /// Constructor for Realm
        /// </summary>
        private VersionEntity()
        {
            // All four collections must exist before use, because the methods below call Add and
            // Remove on them without null checks.
            this.Previews = new List<VersionPreviewEntity>();
            this.Statuses = new List<VersionStatusEntity>();
            this.ActivityHistory = new List<VersionActivityEntity>();
            this.Variants = new List<VersionVariantEntity>();
        }

        /// <summary>
        /// Checks if revision is the same.
        /// </summary>
        /// <param name="other">Revision to compare.</param>
        /// <returns>True if same.</returns>
        public bool IsSameRevisionAs(IRevisionDetails other)
        {
            // Only another VersionEntity can match, so a VersionDetails with the same ID compares
            // as different. The comparison uses ID only.
            var otherVersion = other as VersionEntity;
            if (otherVersion == null)
            {
                return false;
            }

            return otherVersion.ID == ID;
        }

        /// <summary>
        /// Gets <see cref="ItemInfo.GetReviewFileName(FileName)"/>
        /// </summary>
        /// <param name="itemFileName">Curr file name of the item</param>
        /// <returns></returns>
        public FileName GetReviewFileName(FileName itemFileName)
        {
            return VersionDetails.GetVersionReviewFileName(itemFileName, VersionNumber);
        }

        /// <summary>
        /// Creates version details which must be used externally.
        /// </summary>
        /// <returns>New version details without binding to Realm DB.</returns>
        public VersionDetails CreateDetails()
        {
            // The result is a snapshot. Statuses are copied into an array of Status values, so
            // later changes to this entity do not reach it.
            return new VersionDetails(ID, Guid, ItemID, VersionNumber, Hash, Statuses.Select(s => s.CreateStatus()).ToArray());
        }

        /// <summary>
        /// Updates version entity with new status
        /// </summary>
        /// <param name="status">Status to set</param>
        /// <param name="publisher">Publisher who performed status change.</param>
        /// <returns>Result of update</returns>
        public UpdateStatusResult UpdateStatus(Status status, VersionPublisher publisher)
        {
            // A none status means removal by workflow. A null result means nothing was found to
            // remove, so no event or activity is recorded.
            var remove = status.IsNone;
            var result = remove ? TryRemoveStatus(status) : AddOrUpdateStatus(status, publisher);
            if (result != null)
            {
                if (remove)
                {
                    AddtemVersionStatusesRemovedEvent(publisher, result);
                }
                else{

                    AddtemVersionStatusesChangedEvent(publisher, result);
                }
            }
            // WasRemoved is true only when a removal really happened. When a status was added or
            // changed, StatusEntity is the live entity.
            return new UpdateStatusResult(result != null && remove, result);
        }

        /// <summary>
        /// Adds comment to the version
        /// </summary>
        /// <param name="publisher">Publisher who adds comment</param>
        /// <param name="text">Comment text</param>
        /// <returns>New comment added to versions</returns>
        public VersionCommentEntity CreateComment(VersionPublisher publisher, string text)
        {
            // The workspace event and the activity entry share the same event object and use the
            // comment's own timestamp. This method does not add the comment to any collection on
            // the version.
            var comment = new VersionCommentEntity(this, publisher, text);
            var evt = ItemVersionCommentAddedWorkspaceEvent.FromVersion(this, comment);
            AddEvent(evt);
            AddActivity(publisher, comment.Timestamp, "ItemVersionCommentAdded", evt);
            return comment;
        }

        /// <summary>
        /// Removes variant of version
        /// </summary>
        /// <param name="variant">Variant to remove</param>
        public void RemoveVariant(VersionVariantEntity variant)
        {
            // The result of Remove is not checked, so the event and the activity are recorded even
            // when the variant was not in the list. The activity uses the variant's publisher and
            // the current UTC time.
            this.Variants.Remove(variant);
            var evnt = ItemVersionVariantRemovedWorkspaceEvent.ForVariant(variant);
            AddEvent(evnt);
            this.ActivityHistory.Add(VersionActivityEntity.Create(this, variant.Publisher, DateTime.UtcNow, "ItemVersionVariantRemoved", evnt));
        }

        /// <summary>
        /// Adds new variant for version.
        /// </summary>
        /// <param name="guid">New variant guid</param>
        /// <param name="publisher">Publisher who adds variant</param>
        /// <param name="description">New variant description</param>
        /// <param name="hash">Object hash.</param>
        /// <param name="fileName">New variant file name</param>
        /// <param name="fileSize">New variant file size</param>
        /// <returns></returns>
        public VersionVariantEntity AddVariant(Guid guid, VersionPublisher publisher, string description, SHA256Hash hash, FileName fileName, long fileSize)
        {
            // The file name is stored as a string. The new variant joins the end of Variants
            // before its event is raised.
            var variant = new VersionVariantEntity(guid, this, publisher, description, hash, fileName.ToString(), fileSize);
            this.Variants.Add(variant);

            var evnt = ItemVersionVariantAddedWorkspaceEvent.ForVariant(variant);
            AddEvent(evnt);
            this.ActivityHistory.Add(VersionActivityEntity.Create(this, variant.Publisher, variant.Timestamp, "ItemVersionVariantAdded", evnt));
            return variant;
        }

        /// <summary>
        /// Adds activity to version. 
        /// </summary>
        /// <param name="publisher">Publisher who was source of event.</param>
        /// <param name="timestamp">Timestamp when activity occured.</param>
        /// <param name="activityName">Version activity id.</param>
        /// <param name="evnt">User's event occurred.</param>
        public void AddActivity(VersionPublisher publisher, DateTime timestamp, string activityName, object evnt)
        {
            this.ActivityHistory.Add(VersionActivityEntity.Create(this, publisher, timestamp, activityName, evnt));
        }

        private VersionStatusEntity AddOrUpdateStatus(Status status, VersionPublisher publisher)
        {
            // Matching is by workflow. An existing entity is changed in place, so it keeps its
            // identity and its place in Statuses.
            var updateStatus = this.Statuses.FirstOrDefault(s => s.IsFromSameWorkflow(status));
            if (updateStatus == null)
            {
                // The color is stored as its string form.
                updateStatus = new VersionStatusEntity(this, publisher, status.WorkflowName, status.Name, status.Color.ToString());
                this.Statuses.Add(updateStatus);
            }
            else
            {
                updateStatus.ChangeTo(status, publisher);
            }
            return updateStatus;
        }

        private VersionStatusEntity TryRemoveStatus(Status status)
        {
            // Only the first entity from that workflow is removed. The removed entity is returned
            // so that the caller can record the event.
            var updateStatus = this.Statuses.FirstOrDefault(s => s.IsFromSameWorkflow(status));
            if (updateStatus != null)
            {
                this.Statuses.Remove(updateStatus);
            }
            return updateStatus;
        }

        private void AddtemVersionStatusesChangedEvent(VersionPublisher publisher, VersionStatusEntity statusEntity)
        {
            // The activity uses the status entity's timestamp, not the current time.
            var evt = ItemVersionStatusesChangedWorkspaceEvent.FromVersion(this, statusEntity);
            AddEvent(evt);
            this.ActivityHistory.Add(VersionActivityEntity.Create(this, publisher, statusEntity.Timestamp, "ItemVersionStatusesChanged", evt));
        }
        private void AddtemVersionStatusesRemovedEvent(VersionPublisher publisher, VersionStatusEntity statusEntity)
        {
            var evt = ItemVersionStatusRemovedWorkspaceEvent.FromVersion(this, statusEntity);
            AddEvent(evt);
            this.ActivityHistory.Add(VersionActivityEntity.Create(this, publisher, statusEntity.Timestamp, "ItemVersionStatusRemoved", evt));
        }
    }

    /// <summary>
    /// Represent single preview data.
    /// </summary>
    public class VersionPreviewEntity : RevisionPreviewEntityBase
    {
        /// <summary>
        /// Version.
        /// </summary>
        public VersionEntity Version { get; set; }

        /// <summary>
        /// Version entity id.
        /// </summary>
        public long VersionID { get; private set; }

        /// <summary>
        /// Gets storage location for this preview.
        /// </summary>
        public override StorageLocation StorageLocation
        {
            get
            {
                return StorageLocation.RootFolder;
            }
        }

        /// <summary>
        /// Streamlined form for RealmDB collections.
        /// </summary>
        private VersionPreviewEntity()
        {

        }

        /// <summary>
        /// Regular constructor
        /// </summary>
        /// <param name="version"><see cref="Version"/>Version.</param>
        /// <param name="fileName"><see cref="FileName"/>Name of the preview's content file.</param>
        /// <param name="previewFormat"><see cref="PreviewFormat"/>Preview's content format.</param>
        /// <param name="hash"><see cref="Hash"/>Preview's content hash.</param>
        /// <param name="thumbnailHash"><see cref="ThumbnailHash"/>Preview's thumbnail content hash.</param>
        /// <param name="thumbnailFormat"><see cref="ThumbnailFormat"/>Preview's thumbnail format.</param>
        public VersionPreviewEntity(VersionEntity version, string fileName, string previewFormat, SHA256Hash hash, string thumbnailHash, string thumbnailFormat)
        {
            // VersionID is not set here.
            Version = version;
            Hash = hash;
            FileName = fileName;
            PreviewFormat = previewFormat;
            ThumbnailHash = thumbnailHash;
            ThumbnailFormat = thumbnailFormat;
            // Every construction makes a new Guid, so a clone never shares a Guid with its source.
            Guid = GuidGenerator.NewGuid();
        }

        /// <summary>
        /// Retieves clone of current version preview with new version.
        /// </summary>
        /// <param name="version">Version to bind.</param>
        /// <returns></returns>
        public VersionPreviewEntity Clone(VersionEntity version)
        {
            // Content fields and hashes are copied to the new version, but the clone gets its own
            // Guid.
            return new VersionPreviewEntity(version, FileName, PreviewFormat, Hash, ThumbnailHash, ThumbnailFormat);
        }
    }

    /// <summary>
    /// Update status result.
    /// </summary>
    public class UpdateStatusResult
    {
        /// <summary>
        /// Was status removed after update? (<see cref="VersionStatusEntity"/>)
        /// </summary>
        public bool WasRemoved { get; private set; }

        /// <summary>
        /// Status entity. (<see cref="VersionStatusEntity"/>)
        /// </summary>
        public VersionStatusEntity StatusEntity { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wasRemoved"><see cref="WasRemoved"/></param>
        /// <param name="statusEntity"><see cref="StatusEntity"/></param>
        public UpdateStatusResult(bool wasRemoved, VersionStatusEntity statusEntity)
        {
            this.WasRemoved = wasRemoved;
            this.StatusEntity = statusEntity;
        }
    }
    /// <summary>
    /// Identifies publisher of version and variants.
    /// </summary>
    public class VersionPublisher
    {
        /// <summary>
        /// Guid of person.
        /// </summary>
        public Guid Guid { get; private set; }
        /// <summary>
        /// Name of person.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Realm constructor
        /// </summary>
        private VersionPublisher() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="guid"><see cref="Guid"/></param>
        /// <param name="name"><see cref="Name"/></param>
        public VersionPublisher(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        /// <summary>
        /// Gets object representation as string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This returns Name as stored, so it is null when the name is null.
            return Name;
        }
    }
}
