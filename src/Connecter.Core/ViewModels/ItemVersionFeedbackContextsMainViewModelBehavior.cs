using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Responsible for fetching feedback contexts for a given item version.
  /// </summary>
  public class ItemVersionFeedbackContextsMainViewModelBehavior : IFeedbackContextsMainViewModelBehavior
  {
    private readonly IItemVersionsFeedbackManager mItemVersionsFeedbackManager;

    /// <summary>
    /// Read on every call, so each call uses the version details of the current Target.
    /// </summary>
    private IVersionDetails VersionDetails => Target.VersionDetails;

    /// <inheritdoc />
    public IFeedbackManager FeedbackManager => mItemVersionsFeedbackManager;

    /// <inheritdoc />
    public FeedbackTarget Target { get; private set; }


    /// <summary>
    /// The target is stored as given and not checked; a null value fails only when a call is made.
    /// </summary>
    public ItemVersionFeedbackContextsMainViewModelBehavior(IItemVersionsFeedbackManager itemVersionsFeedbackManager,
      FeedbackTarget context)
    {
      Target = context;
      mItemVersionsFeedbackManager = itemVersionsFeedbackManager;
    }

    /// <inheritdoc />
    public async Task<GetFeedbackResult> GetFeedbackAsync()
    {
      // Unlike the other calls here, this one does not resume on the captured context, so code
      // after awaiting it must not assume it runs on the UI thread.
      return await mItemVersionsFeedbackManager.GetFeedbackAsync(VersionDetails).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task AddFeedbackContextAsync(IFeedbackContext context)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemVersionsFeedbackManager.AddFeedbackContextAsync(VersionDetails, context);
    }

    /// <inheritdoc />
    public Task<FeedbackActionResult> RemoveFeedbackContextAsync(IFeedbackContext context)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemVersionsFeedbackManager.RemoveFeedbackContextAsync(VersionDetails, context);
    }

    /// <inheritdoc />
    public Task<FeedbackActionResult> AddCommentAsync(IFeedbackContext feedbackContext, FeedbackComment comment)
    {
      // No ConfigureAwait(false) - call must run in the UI thread
      return mItemVersionsFeedbackManager.AddCommentAsync(VersionDetails, feedbackContext, comment);
    }
  }
}
