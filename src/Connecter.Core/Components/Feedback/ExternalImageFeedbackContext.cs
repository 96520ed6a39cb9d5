/*
 * Feedback context for an image file held by path; Create always gives it an external asset source
 * built from that path.
 */
using System;
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    public class ExternalImageFeedbackContext : FeedbackContextBase
    {
        public static ExternalImageFeedbackContext Create(FilePath filePath)
        {
            return new ExternalImageFeedbackContext(0, GuidGenerator.NewGuid(), FeedbackContextSource.ExternalAsset(filePath));
        }

        public override FeedbackContextType Type
        {
            get { return FeedbackContextType.ExternalImage; }
        }
                
        public ExternalImageFeedbackContext(long id, Guid guid, FeedbackContextSource contextSource)
            : base(id, guid, contextSource)
        {
        }

        /// <summary>
        /// Returns a new context with the same ID and Guid and a source for the new path; this
        /// instance is left unchanged.
        /// </summary>
        public ExternalImageFeedbackContext WithFilePath(FilePath filePath)
        {
            return new ExternalImageFeedbackContext(ID, Guid, ContextSource.WithNewFilePath(filePath));
        }

        /// <summary>
        /// Keeps the file name and moves it into directoryPath. The current source has to be an
        /// external asset source, or the cast in FeedbackContextSource throws.
        /// </summary>
        public ExternalImageFeedbackContext WithDirectoryPath(DirectoryPath directoryPath)
        {
            return new ExternalImageFeedbackContext(ID, Guid, ContextSource.WithDirectoryPath(directoryPath));
        }
    }
}
