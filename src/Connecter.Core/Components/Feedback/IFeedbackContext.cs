/*
 * Identifies a feedback context by numeric ID and by Guid, together with its type and source.
 */
using Connecter.IO;
using Connecter.Teamwork;

namespace Connecter.Components.Feedback
{
    public interface IFeedbackContext
    {
        long ID
        {
            get;
        }

        System.Guid Guid
        {
            get;
        }

        FeedbackContextType Type
        {
            get;
        }

        FeedbackContextSource ContextSource
        {
            get;
        }
    }
}
