/*
 * Feedback behavior for one target. It exposes the manager and the target, fetches feedback, adds
 * or removes feedback contexts and adds comments, all asynchronously. Removing a context and
 * adding a comment return an action result.
 */
using System.Threading.Tasks;
using Connecter.Components.Feedback;

namespace Connecter.ViewModels
{
    public interface IFeedbackContextsMainViewModelBehavior
    {
        IFeedbackManager FeedbackManager { get; }
        FeedbackTarget Target { get; }

        Task<GetFeedbackResult> GetFeedbackAsync();

        Task AddFeedbackContextAsync(IFeedbackContext context);
        Task<FeedbackActionResult> RemoveFeedbackContextAsync(IFeedbackContext context);

        Task<FeedbackActionResult> AddCommentAsync(IFeedbackContext context, FeedbackComment comment);
    }
}
