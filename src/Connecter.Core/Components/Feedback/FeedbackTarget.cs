/*
 * Identifies what feedback is attached to: a whole item or one version of an item. The constructor
 * chosen sets Type and fills the fields that kind needs. Each getter then resolves the guid, file
 * name or path from those fields.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Components.Feedback
{
    public class FeedbackTarget
    {
        public static FeedbackTarget ForItem(IBaseItem item) => new FeedbackTarget(item);
        public static FeedbackTarget ForVersion(IBaseItem item, IVersionDetails versionDetails, FilePath versionFilePath) => new FeedbackTarget(item, versionDetails, versionFilePath);

        public IBaseItem Item { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }
        public FilePath VersionFilePath { get; private set; }
        public bool IsItem => Type == FeedbackTargetType.Item;
        public bool IsItemVersion => Type == FeedbackTargetType.ItemVersion;
        public FeedbackTargetType Type { get; private set; }

        /// <summary>
        /// VersionDetails and VersionFilePath stay null for item targets, so only Item is read for
        /// them.
        /// </summary>
        public FeedbackTarget(IBaseItem item)
        {
            Item = item;
            Type = FeedbackTargetType.Item;
        }
        public FeedbackTarget(IBaseItem item, IVersionDetails versionDetails, FilePath versionFilePath)
        {
            Item = item;
            VersionDetails = versionDetails;
            VersionFilePath = versionFilePath;
            Type = FeedbackTargetType.ItemVersion;
        }

        /// <summary>
        /// A version target is identified by its version guid, not by the item's guid, so two
        /// versions of one item give different guids.
        /// </summary>
        public Guid GetTargetGuid()
        {
            switch (Type) {
                case FeedbackTargetType.Item:
                    return Item.Guid;
                case FeedbackTargetType.ItemVersion:
                    return VersionDetails.Guid;
                default:
                    throw new NotSupportedException("Target type not supported");
            }
        }
        /// <summary>
        /// For a version, the name comes from VersionFilePath rather than from the item, so it can
        /// differ from Item.FileName.
        /// </summary>
        public FileName GetTargetFileName()
        {
            switch (Type) {
                case FeedbackTargetType.Item:
                    return Item.FileName;
                case FeedbackTargetType.ItemVersion:
                    return VersionFilePath.FileName;
                default:
                    throw new NotSupportedException("Target type not supported");
            }
        }
        /// <summary>
        /// Same choice as GetTargetFileName: the item's own path for Item, the stored version file
        /// path for ItemVersion.
        /// </summary>
        public FilePath GetTargetFilePath()
        {
            switch (Type) {
                case FeedbackTargetType.Item:
                    return Item.FilePath;
                case FeedbackTargetType.ItemVersion:
                    return VersionFilePath;
                default:
                    throw new NotSupportedException("Target type not supported");
            }
        }
    }
}
