/*
 * Represents one feedback context in a list, holding its text, thumbnail and loading, selection
 * and current-context flags, and raising a change notification when most of them are set. The
 * parent view model supplies the feedback target, item type system and previews generator, and
 * handles removal. The state-based constructor restores saved text and thumbnail; LoadThumbnail
 * then fills in the preview. Video frame contexts get a timestamp label instead of a thumbnail.
 * Other contexts try the custom preview delegate, then the previews generator, and otherwise show
 * a friendly-state message. A single cancellation token is created at construction, passed to
 * every preview call and cancelled in OnDispose.
 */
using System;
using System.Threading;
using System.Windows.Media.Imaging;
using Connecter.Components.Feedback;
using Connecter.Model;
using sybelio.Presentation.WPF.Commands;
using sybelio.Native;
using Connecter.IO;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Represents a single feedback context in the UI.
  /// </summary>
  public class FeedbackContextViewModel : BaseViewModel, IContextMenuSupportingViewModel
  {
    private readonly FeedbackContextsMainViewModel mParent;
    private readonly Func<IFeedbackContext, CancellationToken, Task<BitmapSource>> mProvideCustomPreviewAction;
    private CancellationTokenSource mCancellationTokenSource;
    /// <summary>
    /// Copied once in the constructor, so LoadThumbnail can pass it without reading
    /// mCancellationTokenSource, which OnDispose sets to null.
    /// </summary>
    private readonly CancellationToken mCancellation;

    private string mText;
    private bool mIsLoading;
    private bool mIsSelected;
    private BitmapSource mThumbnail;
    private bool mIsCurrentContext;

    private readonly CommonContextMenuViewModel mContextMenuViewModel;

    /// <summary>
    /// Both read through the parent on each access, so the parent must expose them before a
    /// thumbnail load or a friendly state is shown.
    /// </summary>
    private IItemTypeSystem ItemTypeSystem => mParent.ItemTypeSystem;
    private IPreviewsGenerator PreviewsGenerator => mParent.PreviewsGenerator;

    public IFeedbackContext FeedbackContext { get; private set; }

    public string Text
    {
      get { return mText; }
      set
      {
        if (string.Equals(mText, value))
          return;
        mText = value;
        OnPropertyChanged(nameof(Text));
      }
    }

    public bool IsLoading
    {
      get { return mIsLoading; }
      set
      {
        if (mIsLoading == value)
          return;
        mIsLoading = value;
        OnPropertyChanged(nameof(IsLoading));
      }
    }

    public bool IsSelected
    {
      get { return mIsSelected; }
      set
      {
        if (mIsSelected == value)
          return;
        mIsSelected = value;
        OnPropertyChanged(nameof(IsSelected));
      }
    }

    public BitmapSource Thumbnail
    {
      get { return mThumbnail; }
      // Unlike the other setters, there is no equality check, so assigning the same bitmap still
      // raises a notification.
      set
      {
        mThumbnail = value;
        OnPropertyChanged(nameof(Thumbnail));
      }
    }

    public string Description
    {
      get
      {
        switch (FeedbackContext.Type)
        {
          case FeedbackContextType.Entity:
            return GetEntityContextDescription();
          case FeedbackContextType.ExternalImage:
            // The file name is resolved by the context source against the parent's target; an
            // external image named a.png reads "Additional feedback context: a.png".
            return $"Additional feedback context: {GetTargetFileName()}";
          case FeedbackContextType.SceneState:
            return $"Additional feedback context: {GetTargetFileName()} (interactive preview)";
          case FeedbackContextType.VideoFrame:
            return $"Additional feedback context: {GetTargetFileName()} (video frame)";
          default:
            return null;
        }
      }
    }

    private string GetEntityContextDescription()
    {
      switch (mParent.Target.Type)
      {
        case FeedbackTargetType.Item:
          return "Asset feedback context";
        case FeedbackTargetType.ItemVersion:
          return "Asset version feedback context";
        default:
          return null;
      }
    }

    public bool IsCurrentContext
    {
      get { return mIsCurrentContext; }
      set
      {
        if (mIsCurrentContext == value)
          return;
        mIsCurrentContext = value;
        OnPropertyChanged(nameof(IsCurrentContext));
      }
    }

    public bool IsVideoFrameContext => FeedbackContext.Type == FeedbackContextType.VideoFrame;

    public ICommonContextMenuViewModel ContextMenuViewModel => mContextMenuViewModel;

    public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

    public DelegateCommand SelectCommand { get; private set; }

    private void SelectCommandAction()
    {
      IsSelected = true;
    }

    /// <summary>
    /// Fields are assigned directly, so restoring the saved text and thumbnail raises no change
    /// notifications. A non-video context with no saved thumbnail shows "Preview not available"
    /// straight away.
    /// </summary>
    public FeedbackContextViewModel(FeedbackContextsMainViewModel parent, FeedbackContextState contextState,
      Func<IFeedbackContext, CancellationToken, Task<BitmapSource>> provideCustomPreviewAction = null)
      : this(parent, contextState.FeedbackContext, provideCustomPreviewAction)
    {
      mText = contextState.Text;
      mThumbnail = contextState.Thumbnail;

      if (!IsVideoFrameContext && mThumbnail == null)
        ShowPreviewNotAvailableFriendlyState();
    }

    public FeedbackContextViewModel(FeedbackContextsMainViewModel parent, IFeedbackContext feedbackContext,
      Func<IFeedbackContext, CancellationToken, Task<BitmapSource>> provideCustomPreviewAction = null)
    {
      mParent = parent;
      FeedbackContext = feedbackContext;
      mProvideCustomPreviewAction = provideCustomPreviewAction;

      FriendlyStateViewModel = new FriendlyStateViewModel();
      mContextMenuViewModel = new CommonContextMenuViewModel();

      mCancellationTokenSource = new CancellationTokenSource();
      mCancellation = mCancellationTokenSource.Token;

      SelectCommand = new DelegateCommand(SelectCommandAction);

      // Entity contexts get no Remove command. The ordering priorities 1, 2 and 3 put Remove
      // before "Open in Explorer" and "Properties".
      if (FeedbackContext.Type != FeedbackContextType.Entity)
      {
        mContextMenuViewModel.AddCommand(new ViewModelCommand("Remove Context",
          () =>
          {
            // Removal passes removeFromWorkspace true, so the context is removed from the workspace too.
            mParent.RemoveContext(this, removeFromWorkspace: true);
          },
          () => FeedbackContext.Type != FeedbackContextType.Entity, 1d));
      }

      mContextMenuViewModel.AddCommands(
        new ViewModelCommand("Open in Explorer",
         () =>
        {
          FilePath targetFilePath = GetTargetFilePath();

          // An empty or null target path makes the command do nothing.
          if (targetFilePath.IsNotNullOrEmpty())
            WindowsUtils.OpenFileInExplorer(targetFilePath);
        }, 2d),

        new ViewModelCommand("Properties",
        () =>
        {
          FilePath targetFilePath = GetTargetFilePath();
          
          if (targetFilePath.IsNotNullOrEmpty())
            NativeMethods.ShowFileProperties(targetFilePath.FullPath);
        }, 3d));
    }

    /// <summary>
    /// Declared async void, so callers cannot await it; every exception except cancellation ends in
    /// the catch blocks below.
    /// </summary>
    public async void LoadThumbnail()
    {
      if (IsVideoFrameContext)
      {
        var context = (VideoFrameFeedbackContext)FeedbackContext;
        // A timestamp with a nonzero hour part uses the format with hours; one under an hour, such
        // as five minutes, uses the shorter format.
        Text = context.Timestamp.Hours > 0
          ? context.Timestamp.ToConnecterTime()
          : context.Timestamp.ToConnecterTimeWithoutHours();
        // Video frames return before IsLoading is set, so they never show a loading state.
        return;
      }

      IsLoading = true;

      try
      {
        // Clears any friendly state left by an earlier load before trying again.
        FriendlyStateViewModel.Hide();

        if (mProvideCustomPreviewAction != null)
          Thumbnail = await mProvideCustomPreviewAction(FeedbackContext, mCancellation);

        // This tests the current property, not only the delegate's result. A thumbnail restored by
        // the state constructor, with no custom delegate, skips generation.
        if (Thumbnail == null)
        {
          FilePath targetFilePath = GetTargetFilePath();

          if (targetFilePath.IsNotNullOrEmpty())
          {
            // Try to generate one...
            ThumbnailData thumbnailData = await PreviewsGenerator.GenerateThumbnailPreviewForAsync(targetFilePath, mCancellation);

            if (thumbnailData.HasImage)
              Thumbnail = thumbnailData.Bitmap;
            else
              ShowPreviewNotAvailableFriendlyState();
          }
          else
          {
            // Can only happen if something is wrong...
            ShowPreviewNotAvailableFriendlyState();
          }
        }
      }
      catch (OperationCanceledException)
      {
        // Nothing to worry about here (eg. user switched to a different context).
      }
      catch (Exception ex)
      {
        // Logging runs on a pool thread, while the friendly state is set on the calling thread.
        Task.Run(() => Log.Error(ex, "Error while loading preview"));
        ShowReadingPreviewFailedFriendlyState();
      }
      finally
      {
        // Runs after cancellation too, so the loading indicator is always cleared.
        IsLoading = false;
      }
    }

    private FileName GetTargetFileName()
    {
      return FeedbackContext.ContextSource.GetTargetFileName(mParent.Target);
    }

    private FilePath GetTargetFilePath()
    {
      return FeedbackContext.ContextSource.GetTargetFilePath(mParent.Target);
    }

    /// <summary>
    /// The icon comes from the item type matching the target file's extension.
    /// </summary>
    private void ShowPreviewNotAvailableFriendlyState()
    {
      FriendlyStateViewModel.Show(
          ItemTypeSystem.GetItemType(GetTargetFileName().Extension).IconID,
          "Preview not available");
    }

    private void ShowReadingPreviewFailedFriendlyState()
    {
      FriendlyStateViewModel.Show(
          ItemTypeSystem.GetItemType(GetTargetFileName().Extension).IconID,
          "Reading preview failed");
    }

    /// <summary>
    /// Cancelling before disposing lets pending preview calls end through
    /// OperationCanceledException. Setting the field to null makes a second dispose skip this
    /// block.
    /// </summary>
    protected override void OnDispose()
    {
      base.OnDispose();

      if (mCancellationTokenSource != null)
      {
        mCancellationTokenSource.Cancel();
        mCancellationTokenSource.Dispose();
        mCancellationTokenSource = null;
      }

      mContextMenuViewModel.Dispose();
    }
  }
}
