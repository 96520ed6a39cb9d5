/*
 * Wraps a FeedbackReply for editing in the UI, copying its text, timestamp and connecter paths
 * into the view model when constructed and writing them back to the reply when it is added or
 * saved. Services come from the parent comment view model, and the feedback manager is reached
 * through it. Snapshots (GetState/SetState) and unsaved-change records
 * (GetUnsavedChanges/LoadChanges) let edits be captured and later restored. Changes to snippet
 * mode, publishing status or the path collection each re-run the path refresh with the parent
 * comment's selection flag.
 */
using Connecter.Common;
using Connecter.Components.Feedback;
using System;
using System.Linq;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Represents a <see cref="FeedbackReply"/> in the UI.
  /// Since anonymous feedback does not support replies, this class
  /// contains no anonymous-specific code.
  /// </summary>
  public class FeedbackCommentReplyViewModel : FeedbackEditableItemViewModelBase, IContainCreatedAt
  {
    private bool mIsInSnippetMode;

    private IFeedbackManager FeedbackManager { get { return Comment.FeedbackManager; } }

    public FeedbackReply Reply { get; private set; }

    protected override FeedbackAuthor ItemAuthor { get { return Reply.Author; } }

    public FeedbackCommentViewModel Comment { get; private set; }

    DateTime IContainCreatedAt.CreatedAt { get { return Timestamp; } }

    /// <summary>
    /// Determines whether this reply's <see cref="FeedbackCommentViewModel.IsSelected">parent comment</see>
    /// has already been selected.
    /// </summary>
    public bool IsInSnippetMode
    {
      get
      {
        return mIsInSnippetMode;
      }
      set
      {
        // Setting the same value again is ignored, so no notification or path refresh happens.
        if (mIsInSnippetMode == value)
          return;
        mIsInSnippetMode = value;
        OnPropertyChanged("IsInSnippetMode");
        OnIsInSnippetModeChanged();
      }
    }

    private void OnIsInSnippetModeChanged()
    {
      RefreshConnecterPaths();
    }

    public FeedbackCommentReplyViewModel(FeedbackCommentViewModel comment, FeedbackReply reply) : base(comment.ItemsManager, comment.MessageDialog, comment.ItemTypeSystem, comment.PreviewsGenerator, comment.TeamworkModuleState, comment.PopupNotificationsQueue, comment.CataloguedItemsContainer, comment.LightboxPresenterService)
    {
      Comment = comment;
      Reply = reply;
      Timestamp = reply.Timestamp;
      Text = reply.Text;
      // A positive ID marks a reply that has already been stored; an ID of 0 or less starts it as
      // a draft.
      mPublishingStatus = reply.ID > 0 ? CommentPublishingStatus.Added : CommentPublishingStatus.Draft;

      foreach (var path in reply.ConnecterPaths)
        ConnecterPaths.Add(CreateConnecterPathViewModel(path));

      RefreshEditability();
    }

    public ReplyState GetState()
    {
      return new ReplyState(Reply, Text, ConnecterPaths.Select(vm => vm.ConnecterPath).ToArray(), HasUnsavedChanges);
    }

    public ReplyUnsavedChanges GetUnsavedChanges()
    {
      // Compares the stored reply's paths with those currently held by the view model, so the
      // record describes path edits relative to the saved reply.
      var connecterPathsChanges = Reply.ConnecterPaths.DiffWith(ConnecterPaths.Select(vm => vm.ConnecterPath));
      return new ReplyUnsavedChanges(Reply.Guid, Text, connecterPathsChanges, HasUnsavedChanges);
    }
    public void LoadChanges(ReplyUnsavedChanges changes)
    {
      // Nothing is applied when the reply can't be edited or the record holds no edits, so text
      // and paths stay as they are.
      if (!IsEditable || !changes.HasUnsavedChanges)
        return;
      Text = changes.Text;
      LoadConnecterPathChanges(changes.ConnecterPathsChanges);
      HasUnsavedChanges = true;
      RefreshConnecterPaths();
    }
    /// <summary>
    /// Restores a snapshot from GetState, including its unsaved-changes flag.
    /// </summary>
    public void SetState(ReplyState replyState)
    {
      Text = replyState.Text;
      HasUnsavedChanges = replyState.HasUnsavedChanges;
      foreach (var path in replyState.ConnecterPaths)
        ConnecterPaths.Add(CreateConnecterPathViewModel(path));
    }

    public void PrepareForAdd()
    {
      // The status is set first; the edited text and paths are then copied into the reply, which
      // is stamped with this view model's timestamp.
      PublishingStatus = CommentPublishingStatus.Added;
      UpdateReplyFromViewModel();
      Reply.UpdateTimestamp(Timestamp);
    }

    private void UpdateReplyFromViewModel()
    {
      Reply.UpdateText(Text);
      Reply.UpdateConnecterPaths(ConnecterPaths.Select(vm => vm.ConnecterPath).ToArray());
    }

    private void RefreshConnecterPaths()
    {
      // Every refresh trigger in this class passes the parent comment's selection state.
      RefreshConnecterPaths(Comment.IsSelected);
    }

    protected override async System.Threading.Tasks.Task SaveChangesToEntityAsync()
    {
      // The entity is updated from the view model before the manager is called, so the update
      // carries the edited text and paths.
      UpdateReplyFromViewModel();
      await FeedbackManager.UpdateReplyAsync(Reply);
    }

    protected override void OnDiscardChanges()
    {
      base.OnDiscardChanges();
      // Text and paths are reset from the stored reply, and the parent comment is then deselected.
      Text = Reply.Text;
      RestoreConnecterPaths(Reply.ConnecterPaths);
      Comment.IsSelected = false;
    }

    protected override void OnPublishingStatusChanged(CommentPublishingStatus oldStatus, CommentPublishingStatus newStatus)
    {
      base.OnPublishingStatusChanged(oldStatus, newStatus);
      RefreshConnecterPaths();
    }

    protected override void OnConnecterPathsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      base.OnConnecterPathsChanged(e);
      RefreshConnecterPaths();
    }
  }
}
