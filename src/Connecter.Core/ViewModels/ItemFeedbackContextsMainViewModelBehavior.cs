using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Responsible for fetching feedback contexts for a given item.
  /// </summary>
  public class ItemFeedbackContextsMainViewModelBehavior : IFeedbackContextsMainViewModelBehavior
  {
    private readonly IItemsFeedbackManager mItemsFeedbackManager;

    /// <summary>
    /// Resolved on every call, so replacing Target changes which item later calls use; a null
    /// Target fails only when a call is made.
    /// </summary>
    private IBaseItem Item => Target.Item;

    /// <inheritdoc />
    public IFeedbackManager FeedbackManager => mItemsFeedbackManager;
    /// <inheritdoc />
    public FeedbackTarget Target { get; private set; }
    

    /// <summary>
    /// Neither argument is checked here; a null manager or target surfaces only on the first call.
    /// </summary>
    public ItemFeedbackContextsMainViewModelBehavior(IItemsFeedbackManager itemsFeedbackManager, FeedbackTarget target)
    {
      Target = target;
      mItemsFeedbackManager = itemsFeedbackManager;
    }

    /// <inheritdoc />
    public Task<GetFeedbackResult> GetFeedbackAsync()
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemsFeedbackManager.GetFeedbackAsync(Item);
    }

    /// <inheritdoc />
    public Task AddFeedbackContextAsync(IFeedbackContext context)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemsFeedbackManager.AddFeedbackContextAsync(Item, context);
    }

    /// <inheritdoc />
    public Task<FeedbackActionResult> RemoveFeedbackContextAsync(IFeedbackContext context)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemsFeedbackManager.RemoveFeedbackContextAsync(Item, context);
    }

    /// <summary>
    /// Returns the manager's task directly, so any fault is seen by whoever awaits it.
    /// </summary>
    public Task<FeedbackActionResult> AddCommentAsync(IFeedbackContext feedbackContext, FeedbackComment comment)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemsFeedbackManager.AddCommentAsync(Item, feedbackContext, comment);
    }
  }
}
