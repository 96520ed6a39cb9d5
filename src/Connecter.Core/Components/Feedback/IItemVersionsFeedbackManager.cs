/*
 * Declares feedback operations for one item version: reading its feedback, adding a context,
 * commenting on it and removing it, all asynchronous.
 */
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Feedback
{
	public interface IItemVersionsFeedbackManager : IFeedbackManager
	{
		Task<GetFeedbackResult> GetFeedbackAsync(IVersionDetails versionDetails);

		/// <summary>
		/// Returns a bare Task, while the comment and removal calls report a FeedbackActionResult.
		/// </summary>
		Task AddFeedbackContextAsync(IVersionDetails versionDetails, IFeedbackContext context);
		Task<FeedbackActionResult> AddCommentAsync(IVersionDetails versionDetails, IFeedbackContext context, FeedbackComment comment);

		Task<FeedbackActionResult> RemoveFeedbackContextAsync(IVersionDetails versionDetails, IFeedbackContext context);
	}
}
