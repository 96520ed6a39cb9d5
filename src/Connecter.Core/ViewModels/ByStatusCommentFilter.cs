using System.Collections.Generic;
using System.Linq;
using Connecter.Components.Feedback;
using sybelio.ComponentModel;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Represents a filter in the <see cref="MarkupModeLeftMenuViewModel"/>, which the user
  /// can use to show or hide comments by their status. The number of existing comments with
  /// given status is represented by the <see cref="ItemsCount"/> value; if the user has any
  /// comments with given status, the filter will be visible in the UI and be able to filter out
  /// comments using the <see cref="PassesFilter"/> method.
  /// </summary>
  public class ByStatusCommentFilter : NotifyingPropertyChangeObject
  {
    private int mItemsCount;
    private bool mIsActive;

    public CommentStatus StatusType { get; private set; }

    public int ItemsCount
    {
      get { return mItemsCount; }
      set
      {
        if (mItemsCount == value)
          return;
        mItemsCount = value;
        OnPropertyChanged(nameof(ItemsCount));
      }
    }

    public bool IsActive
    {
      get { return mIsActive; }
      set
      {
        if (mIsActive == value)
          return;
        mIsActive = value;
        OnPropertyChanged(nameof(IsActive));
      }
    }

    public string Description
    {
      get
      {
        switch (StatusType)
        {
          case CommentStatus.Open:
            return "Show open comments";
          case CommentStatus.Done:
            return "Show done comments";
          case CommentStatus.Resolved:
            return "Show resolved comments";
          case CommentStatus.Canceled:
            return "Show canceled comments";
          default:
            return null;
        }
      }
    }

    public ByStatusCommentFilter(CommentStatus statusType)
    {
      StatusType = statusType;
    }

    /// <summary>
    /// Checks status only; publishing state is not considered, unlike the count below.
    /// </summary>
    public bool PassesFilter(FeedbackCommentViewModel comment)
    {
      return comment.Status == StatusType;
    }

    /// <summary>
    /// Counts only the user's own published comments with this status, so the count can be lower
    /// than the number of comments that pass the filter.
    /// </summary>
    public void RefreshCommentsCount(IEnumerable<FeedbackCommentViewModel> comments)
    {
      // Setting zero can hide the filter in the UI, as the class summary says.
      ItemsCount = comments.Count(c =>
          c.PublishingStatus == CommentPublishingStatus.Added &&
          c.Status == StatusType);
    }
  }
}
