/*
 * Describes what a supporting tool works on: an item, a specific version of an item with its file
 * path, or a bare file path. Whichever constructor runs sets Type, and the Is* properties read it.
 * FromFeedbackTarget and ToFeedbackTarget convert to and from FeedbackTarget. A file-path context
 * has no matching target kind, so converting it throws.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    public class FeedbackSupportingToolContext
    {
        /// <summary>
        /// An Item target maps to an Item context, and an ItemVersion target keeps its item,
        /// version details and version file path. Any other target type throws
        /// NotSupportedException.
        /// </summary>
        public static FeedbackSupportingToolContext FromFeedbackTarget(FeedbackTarget context)
        {
            switch (context.Type) {
                case FeedbackTargetType.Item:
                    return ForItem(context.Item);
                case FeedbackTargetType.ItemVersion:
                    return ForItemVersion(context.Item, context.VersionDetails, context.VersionFilePath);
                default:
                    throw new System.NotSupportedException("Feedback type is not supported");
            }
        }
        public static FeedbackSupportingToolContext ForItem(IBaseItem item) => new FeedbackSupportingToolContext(item);
        public static FeedbackSupportingToolContext ForItemVersion(IBaseItem item, IVersionDetails versionDetails, FilePath filePath) => new FeedbackSupportingToolContext(item, versionDetails, filePath);
        public static FeedbackSupportingToolContext ForFilePath(FilePath filePath) => new FeedbackSupportingToolContext(filePath);

        public IBaseItem Item { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }
        public FilePath FilePath { get; private set; }
        /// <summary>
        /// These flags are derived from Type, so they always agree with the constructor that was
        /// used.
        /// </summary>
        public bool IsItem => Type == FeedbackSupportingToolContextType.Item;
        public bool IsFilePath => Type == FeedbackSupportingToolContextType.File;
        public bool IsItemVersion => Type == FeedbackSupportingToolContextType.ItemVersion;
        public FeedbackSupportingToolContextType Type { get; private set; }

        public FeedbackSupportingToolContext(IBaseItem item)
        {
            Item = item;
            Type = FeedbackSupportingToolContextType.Item;
        }
        /// <summary>
        /// Item and VersionDetails stay null here, so a File context carries nothing but the path.
        /// </summary>
        public FeedbackSupportingToolContext(FilePath filePath)
        {
            FilePath = filePath;
            Type = FeedbackSupportingToolContextType.File;
        }
        public FeedbackSupportingToolContext(IBaseItem item, IVersionDetails versionDetails, FilePath filePath)
        {
            Item = item;
            VersionDetails = versionDetails;
            FilePath = filePath;
            Type = FeedbackSupportingToolContextType.ItemVersion;
        }

        /// <summary>
        /// This reverses FromFeedbackTarget for Item and ItemVersion. File, like any other type,
        /// throws because FeedbackTarget has no form that is only a file path.
        /// </summary>
        public FeedbackTarget ToFeedbackTarget()
        {
            switch (Type) {
                case FeedbackSupportingToolContextType.Item:
                    return FeedbackTarget.ForItem(Item);
                case FeedbackSupportingToolContextType.ItemVersion:
                    return FeedbackTarget.ForVersion(Item, VersionDetails, FilePath);
                case FeedbackSupportingToolContextType.File:
                default:
                    throw new System.NotSupportedException("Context type is not supported for feedback");
            }
        }
    }
}
