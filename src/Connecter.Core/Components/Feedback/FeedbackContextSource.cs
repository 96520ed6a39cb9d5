/*
 * Decides how a feedback context finds its target file. An entity source asks the FeedbackTarget,
 * while an external asset source uses its own stored path. The base class also creates external
 * asset sources and derives new ones for another file or directory.
 */
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    public abstract class FeedbackContextSource
    {
        /// <summary>
        /// One shared instance, so every entity context refers to the same object.
        /// </summary>
        public static readonly FeedbackContextSource Entity = new EntityFeedbackContextSource();

        public static FeedbackContextSource ExternalAsset(FilePath filePath)
        {
            return new ExternalAssetFeedbackContextSource(filePath);
        }

        public abstract FeedbackContextSourceType Type { get; }

        protected FeedbackContextSource()
        {
        }

        /// <summary>
        /// Any source type other than the two handled gives null; GetTargetFilePath below behaves
        /// the same way.
        /// </summary>
        public FileName GetTargetFileName(FeedbackTarget target)
        {
            switch (Type)
            {
                case FeedbackContextSourceType.Entity:
                    return target.GetTargetFileName();
                case FeedbackContextSourceType.ExternalAsset:
                    return this.AsExternalAssetFeedbackContextSource().FilePath.FileName;
            }
            return null;
        }

        public FilePath GetTargetFilePath(FeedbackTarget target)
        {
            switch (Type)
            {
                case FeedbackContextSourceType.Entity:
                    return target.GetTargetFilePath();
                case FeedbackContextSourceType.ExternalAsset:
                    return this.AsExternalAssetFeedbackContextSource().FilePath;
            }
            return null;
        }

        /// <summary>
        /// Always yields an external asset source, even when called on the entity source.
        /// </summary>
        public FeedbackContextSource WithNewFilePath(FilePath filePath)
        {
            return ExternalAsset(filePath);
        }

        /// <summary>
        /// Keeps the file name and swaps the folder: a current file named a.png with directoryPath
        /// D gives D.GetFilePath(a.png).
        /// </summary>
        public FeedbackContextSource WithDirectoryPath(DirectoryPath directoryPath)
        {
            FilePath filePath = this.AsExternalAssetFeedbackContextSource().FilePath;
            return ExternalAsset(directoryPath.GetFilePath(filePath.FileName));
        }

        /// <summary>
        /// Throws InvalidCastException unless this is an ExternalAssetFeedbackContextSource.
        /// </summary>
        public ExternalAssetFeedbackContextSource AsExternalAssetFeedbackContextSource()
        {
            return (ExternalAssetFeedbackContextSource)this;
        }
    }
}
