/*
 * Holds the edited reply, including its ID and author, fixed at construction by a private setter.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemCommentReplyActionParams
    {
        public FeedbackReply Reply { get; private set; }

        public UpdateItemCommentReplyActionParams(FeedbackReply reply)
        {
            Reply = reply;
        }
    }
}
