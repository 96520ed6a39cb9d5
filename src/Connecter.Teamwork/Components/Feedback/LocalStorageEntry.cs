/*
 * One registry entry: the identity of a feedback target, given as a Guid plus a file path for
 * items, and the name of the JSON file that holds its saved state.
 */
using System;
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    internal class LocalStorageEntry
    {
        public Guid EntityGuid { get; private set; }
        public FilePath EntityFilePath { get; private set; }
        public FileName StorageEntryFileName { get; private set; }

        /// <summary>
        /// Each new entry's state file is named after a newly generated GUID with a JSON extension,
        /// not after the item. Version entries carry a null file path, so they match only by Guid,
        /// and other target types yield null.
        /// </summary>
        public static LocalStorageEntry ForTarget(FeedbackTarget target)
        {
            switch (target.Type)
            {
                case FeedbackTargetType.Item:
                    return new LocalStorageEntry(target.Item.Guid, target.Item.FilePath, FileName.Create(GuidGenerator.NewGuid().ToString(), FileExtensions.JSON));
                case FeedbackTargetType.ItemVersion:
                    return new LocalStorageEntry(target.VersionDetails.Guid, null, FileName.Create(GuidGenerator.NewGuid().ToString(), FileExtensions.JSON));
                default:
                    return null;
            }
        }

        public LocalStorageEntry(Guid entityGuid, FilePath entityFilePath, FileName storageEntryFileName)
        {
            EntityGuid = entityGuid;
            EntityFilePath = entityFilePath;
            StorageEntryFileName = storageEntryFileName;
        }
    }
}
