/*
 * Carries the feedback contexts and comments returned together by a feedback query.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class GetFeedbackResult
    {
        /// <summary>
        /// One shared instance with empty sequences, used when there is nothing to return.
        /// </summary>
        public static readonly GetFeedbackResult Empty = new GetFeedbackResult(Enumerable.Empty<IFeedbackContext>(), Enumerable.Empty<FeedbackComment>());

        public IEnumerable<IFeedbackContext> Contexts { get; private set; }
        public IEnumerable<FeedbackComment> Comments { get; private set; }

        public GetFeedbackResult(IEnumerable<IFeedbackContext> contexts, IEnumerable<FeedbackComment> comments)
        {
            this.Contexts = contexts;
            this.Comments = comments;
        }
    }
}
