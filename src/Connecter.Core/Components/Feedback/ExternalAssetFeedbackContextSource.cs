/*
 * Context source for a file held by path; that path is read when resolving the target file and
 * when moving the source to another directory.
 */
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    public class ExternalAssetFeedbackContextSource : FeedbackContextSource
    {
        public override FeedbackContextSourceType Type
        {
            get { return FeedbackContextSourceType.ExternalAsset; }
        }

        public FilePath FilePath { get; private set; }

        public ExternalAssetFeedbackContextSource(FilePath filePath)
        {
            FilePath = filePath;
        }
    }
}
