/*
 * Declares item-level feedback operations that mirror the version manager with IBaseItem in place
 * of IVersionDetails, plus a call to refresh an item's has-feedback flag.
 */
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
	public interface IItemsFeedbackManager : IFeedbackManager
	{
		Task RefreshHasFeedbackPropertyForItemAsync(IBaseItem item);

		Task<GetFeedbackResult> GetFeedbackAsync(IBaseItem item);

		Task AddFeedbackContextAsync(IBaseItem item, IFeedbackContext context);
		Task<FeedbackActionResult> RemoveFeedbackContextAsync(IBaseItem item, IFeedbackContext context);
		Task<FeedbackActionResult> AddCommentAsync(IBaseItem item, IFeedbackContext context, FeedbackComment comment);
	}
}
