/*
 * Declares version-control records for items. IRevision carries what was published, by whom and
 * when, together with its previews. IRevisionDetails carries the content hash, whether the
 * revision is a version or a variant, and where it is stored. IItemVersion and IVersionVariant
 * combine both, and a variant points to its parent version by ID, Guid and number. IVersionDetails
 * pairs the details with statuses, while activity registries and comments record who did what and
 * when.
 */
using Connecter.Model;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    public interface IRevision
    {
        Guid Guid { get; }
        long FileSize { get; }
        DateTime Timestamp { get; }
        VersionPublisher Publisher { get; }
        FileName FileName { get; }
        string Description { get; }
        IEnumerable<IRevisionPreview> Previews { get; }
    }

    public interface IRevisionDetails
    {
        Guid Guid { get; }
        SHA256Hash Hash { get; }
        RevisionType RevisionType { get; }
        StorageLocation StorageLocation { get; }
        
        bool IsSameRevisionAs(IRevisionDetails other);
        FileName GetReviewFileName(FileName itemFileName);
    }

    public enum RevisionType
    {
        Version,
        Variant
    }

    public interface IItemVersion : IRevision, IRevisionDetails
    {
        long ID { get; }
        int VersionNumber { get; }
    }

    public interface IVersionDetails : IRevisionDetails
    {
        long ID { get; }
        int VersionNumber { get; }
        IEnumerable<Status> Statuses { get; }
    }

    public interface IVersionVariant : IRevision, IRevisionDetails
    {
        long ID { get; }
        long VersionID { get; }
        Guid VersionGuid { get; }
        int VersionNumber { get; }
    }

    public interface IRevisionPreview
    {
        /// <summary>
        /// Records a hash and a format for both the full preview and its thumbnail, so each can be
        /// located on its own.
        /// </summary>
        SHA256Hash Hash { get; }
        FileName FileName { get; }
        FileExtension PreviewFormat { get; }
        StorageLocation StorageLocation { get; }

        SHA256Hash ThumbnailHash { get; }
        FileExtension ThumbnailFormat { get; }
    }

    public interface IVersionActivityRegistry
    {
        Guid Guid { get; }

        /// <summary>
        /// The event parameter is typed as object, so the registry accepts any activity payload.
        /// </summary>
        void AddActivity(VersionPublisher publisher, DateTime timestamp, string activityName, object evnt);
    }

    public interface IComment
    {
        Guid Guid { get; }
        VersionPublisher Author { get; }
        DateTime Timestamp { get; }
        string Text { get; }
    }
}
