/*
 * Declares a user-supplied item preview with its own ID and Guid, a local file name, and a storage
 * location in either the file system or the workspace.
 */
using Connecter.IO;
using System;

namespace Connecter.Model.BusinessObjects
{
    public interface ICustomImagePreview : IItemPreview, IEquatable<ICustomImagePreview>
    {
        long ID { get; }
        Guid Guid { get; }
        string LocalFileNameEnc { get; }
        CustomPreviewStorageLocation StorageLocation { get; }

    }

    public enum CustomPreviewStorageLocation
    {
        FileSystem,
        Workspace
    }
}
