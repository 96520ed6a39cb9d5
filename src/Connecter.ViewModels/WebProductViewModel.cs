/*
 * Wraps one web product for display: it forwards the product's name, flags and main preview, loads
 * a cancellable preview thumbnail, and exposes commands that hide the controls box and send
 * gallery, description or files messages through the parent's mediator. Starring and unstarring
 * run asynchronously through the parent's web products manager. A busy flag disables the star
 * command until the call's WhenDone callback runs, and that callback raises PropertyChanged for
 * IsStarred and the caption. Dropped files go to the manager as full path strings. Thumbnail
 * loading keeps at most one monitor and cancels the previous one before each new request.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
  internal class WebProductViewModel : PreviewContainingViewModelBase, IWebProductViewModel
  {
    #region Fields
    readonly IWebProduct mWebProduct;
    readonly WebProductsViewModel mContainingVM;
    /// <summary>
    /// Monitor of the thumbnail request in flight, or null when none; it is replaced on each load
    /// and cleared on cancel.
    /// </summary>
    TaskMonitor<ImageResult> mThumbnailSupplyTaskMonitor;
    readonly float mSearchRelevance;
    bool mIsControlsBoxVisible;

    DelegateCommand mShowGalleryTabCommand;
    DelegateCommand mShowDescriptionTabCommand;
    DelegateCommand mShowFilesTabCommand;
    DelegateCommand mMatchFilesCommand;
    DelegateCommand mStarUnstarCommand;
    /// <summary>
    /// True from a star or unstar click until that call's WhenDone callback runs; while it is set,
    /// CanStarUnstar returns false so a second request cannot start.
    /// </summary>
    bool mIsChangingStarredState = false;
    DelegateCommand mShowLightboxCommand;
    /// <summary>
    /// The three drop commands are created lazily on first access of their properties, not in the
    /// constructor.
    /// </summary>
    DelegateCommand<DataObject> mCompleteDropCommand;
    DelegateCommand<DataObject> mEnterDropModeCommand;
    DelegateCommand mLeaveDropModeCommand;
    #endregion

    #region Constructor
    /// <summary>
    /// Search relevance is fixed at construction; the six non-drop commands are built here, each
    /// paired with its CanExecute check.
    /// </summary>
    public WebProductViewModel(IWebProduct product, WebProductsViewModel parent,
      float searchRelevance)
    {
      mWebProduct = product;
      mContainingVM = parent;
      mSearchRelevance = searchRelevance;
      mShowGalleryTabCommand = new DelegateCommand(ShowGalleryTabAction, CanShowGalleryTab);
      mShowDescriptionTabCommand = new DelegateCommand(ShowDescriptionTabAction, CanShowDescriptionTab);
      mShowFilesTabCommand = new DelegateCommand(ShowFilesTabAction, CanShowFilesTab);
      mStarUnstarCommand = new DelegateCommand(StarUnstarAction, CanStarUnstar);
      mShowLightboxCommand = new DelegateCommand(ShowLightboxAction, CanShowLightbox);
      mMatchFilesCommand = new DelegateCommand(MatchFilesAction, CanMatchFiles);
    }
    #endregion

    #region Properties
    public override IImagePreview MainImagePreview
    {
      get { return mWebProduct.MainImagePreview; }
    }

    internal IWebProduct WebProduct
    {
      get { return mWebProduct; }
    }

    internal float SearchRelevance
    {
      get { return mSearchRelevance; }
    }

    public string Name
    {
      get { return mWebProduct.Name; }
    }

    public bool IsStarred
    {
      get { return mWebProduct.IsStarred; }
    }

    public bool IsSample
    {
      get { return mWebProduct.IsSample; }
    }

    public bool IsNew
    {
      get { return mWebProduct.IsNew; }
    }

    public bool IsControlsBoxVisible
    {
      get { return mIsControlsBoxVisible; }
      set
      {
        // Returning early on an unchanged value keeps PropertyChanged from firing when nothing
        // changed.
        if(mIsControlsBoxVisible == value) return;
        mIsControlsBoxVisible = value;
        OnPropertyChanged("IsControlsBoxVisible");
      }
    }

    public System.Windows.Input.ICommand ShowGalleryTabCommand
    {
      get { return mShowGalleryTabCommand; }
    }

    public System.Windows.Input.ICommand ShowDescriptionTabCommand
    {
      get { return mShowDescriptionTabCommand; }
    }

    public System.Windows.Input.ICommand ShowFilesTabCommand
    {
      get { return mShowFilesTabCommand; }
    }

    public System.Windows.Input.ICommand MatchFilesCommand
    {
      get { return mMatchFilesCommand; }
    }

    public System.Windows.Input.ICommand StarUnstarCommand
    {
      get { return mStarUnstarCommand; }
    }

    public string StarUnstarCommandCaption
    {
      get
      {
        // The caption follows the product's current starred state, so the UI sees it flip only
        // once PropertyChanged is raised for it after a star or unstar call.
        if(!mWebProduct.IsStarred) return "Star";
        else return "Unstar";
      }
    }

    public System.Windows.Input.ICommand ShowLightboxCommand
    {
      get { return mShowLightboxCommand; }
    }

    public System.Windows.Input.ICommand CompleteDropCommand
    {
      get
      {
        // The null-coalescing assignment builds the command once and returns the same instance on
        // every later access.
        return mCompleteDropCommand ??
          (mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction, CanCompleteDrop));
      }
    }

    public System.Windows.Input.ICommand EnterDropModeCommand
    {
      get
      {
        return mEnterDropModeCommand ??
          (mEnterDropModeCommand = new DelegateCommand<DataObject>(EnterDropModeAction, CanEnterDropMode));
      }
    }

    public System.Windows.Input.ICommand LeaveDropModeCommand
    {
      get
      {
        return mLeaveDropModeCommand ??
          (mLeaveDropModeCommand = new DelegateCommand(LeaveDropModeAction, CanLeaveDropMode));
      }
    }
    #endregion

    #region Methods
    public void LoadThumbnail()
    {
      // With no image previews, no request is made and the status becomes NotAvailable.
      if(mWebProduct.ImagePreviewsCount == 0)
      {
        this.PreviewThumbnailStatus = ImageStatus.NotAvailable;
      }
      else
      {
        LoadPreviewThumbnailCore();
      }
    }

    public void UnloadThumbnail()
    {
      // Cancels any pending request, then clears the image and resets the status to NotLoaded, so
      // a later LoadThumbnail starts over.
      CancelAnyUnfinishedThumbnailLoading();
      this.PreviewThumbnail = null;
      this.PreviewThumbnailStatus = ImageStatus.NotLoaded;
    }

    private void ShowGalleryTabAction()
    {
      // Hides the controls box before asking the mediator to show the gallery; the description and
      // files actions follow the same pattern.
      IsControlsBoxVisible = false;
      mContainingVM.MessageMediator.SendMessage(new ShowWebProductGalleryMessage(mWebProduct));
    }

    private bool CanShowGalleryTab()
    {
      return true;
    }

    private void ShowDescriptionTabAction()
    {
      IsControlsBoxVisible = false;
      mContainingVM.MessageMediator.SendMessage(new ShowWebProductDescriptionMessage(mWebProduct));
    }

    private bool CanShowDescriptionTab()
    {
      return true;
    }

    private void ShowFilesTabAction()
    {
      IsControlsBoxVisible = false;
      mContainingVM.MessageMediator.SendMessage(new ShowWebProductFilesMessage(mWebProduct));
    }

    private bool CanShowFilesTab()
    {
      return true;
    }

    private void MatchFilesAction()
    {
      // Sends the files message first and then the plain string message, so the files view is
      // requested before matching is asked to start.
      Analytics.TrackFeature(Analytics.Features.WebProducts_ShowDetailsWindow);

      // show web product files
      mContainingVM.MessageMediator.SendMessage(new ShowWebProductFilesMessage(mWebProduct));

      mContainingVM.MessageMediator.SendMessage("StartMatchingWithPhysicalFilesMessage");
    }

    private bool CanMatchFiles()
    {
      return true;
    }

    private void StarUnstarAction()
    {
      // The busy flag is set and CanExecute is re-queried before the async call starts, so a
      // second click during the call finds the command disabled.
      mIsChangingStarredState = true;
      mStarUnstarCommand.RaiseCanExecuteChanged();
      IsControlsBoxVisible = false;

      // Chooses by the current state: a starred product is unstarred, and an unstarred one is
      // starred.
      if(mWebProduct.IsStarred) UnstarWebProduct();
      else StarWebProduct();
    }

    private bool CanStarUnstar()
    {
      return !mIsChangingStarredState;
    }

    private void StarWebProduct()
    {
      // The OnError callback only logs; the WhenDone callback clears the busy flag, re-enables the
      // command and refreshes IsStarred and the caption from the product.
      mContainingVM.DCWebProductsManager.StarProductAsync(mWebProduct).CaptureContext()
      .OnError(ex =>
      {
        sybelio.Diagnostics.Log.Error(ex, "exception while trying to star webproduct - " + mWebProduct);
      })
      .WhenDone(() =>
      {
        mIsChangingStarredState = false;
        mStarUnstarCommand.RaiseCanExecuteChanged();
        OnPropertyChanged("IsStarred");
        OnPropertyChanged("StarUnstarCommandCaption");
      });
    }

    private void UnstarWebProduct()
    {
      // Mirrors StarWebProduct with the unstar call and its own log message.
      mContainingVM.DCWebProductsManager.UnstarProductAsync(mWebProduct).CaptureContext()
      .OnError(ex =>
      {
        sybelio.Diagnostics.Log.Error(ex, "exception while trying to unstar webproduct - " + mWebProduct);
      })
      .WhenDone(() =>
      {
        mIsChangingStarredState = false;
        mStarUnstarCommand.RaiseCanExecuteChanged();
        OnPropertyChanged("IsStarred");
        OnPropertyChanged("StarUnstarCommandCaption");
      });
    }

    private void ShowLightboxAction()
    {
      mContainingVM.ShowLightbox(mWebProduct);
    }

    private bool CanShowLightbox()
    {
      return true;
    }

    private void CompleteDropAction(DataObject data)
    {
      IDropList dropList = null;
      // Proceeds only when the data yields a drop list that contains files; each path becomes its
      // full path string before the manager call.
      if(mContainingVM.DragDropDataObjectManager.TryGetDropList(data, out dropList) && dropList.ContainsFiles)
      {
        var filePaths = dropList.FilePaths.Select(f => f.FullPath).ToArray();
        // Uses ContinueOnDefaultContext, unlike the CaptureContext used by the star calls, and has
        // no completion callback; errors are only logged.
        mContainingVM.DCWebProductsManager.AddUserFilesToProductAsync(filePaths, WebProduct).ContinueOnDefaultContext()
        .OnError(ex =>
        {
          sybelio.Diagnostics.Log.Error(ex, "exception while adding user files to product");
        });
      }
    }

    private bool CanCompleteDrop(DataObject data)
    {
      // Enabled only when the data carries a files drop list; CanEnterDropMode uses the same
      // check.
      return mContainingVM.DragDropDataObjectManager.ContainsFilesDropList(data);
    }

    private void EnterDropModeAction(DataObject data)
    {
    }

    private bool CanEnterDropMode(DataObject data)
    {
      return mContainingVM.DragDropDataObjectManager.ContainsFilesDropList(data);
    }

    private void LeaveDropModeAction()
    {
    }

    private bool CanLeaveDropMode()
    {
      return true;
    }

    void LoadPreviewThumbnailCore()
    {
      // Cancelling first means only the newest request's monitor is kept: calling LoadThumbnail
      // twice leaves only the second request tracked.
      CancelAnyUnfinishedThumbnailLoading();
      this.PreviewThumbnailStatus = ImageStatus.Loading;
      mThumbnailSupplyTaskMonitor = new TaskMonitor<ImageResult>();
      // The token comes from the new monitor and is passed to the preview manager, tying the
      // request to this monitor's cancellation.
      var cancellationToken = mThumbnailSupplyTaskMonitor.CancellationToken;
      var task = mContainingVM.ProductPreviewsManager
        .GetPreviewThumbnailAsync(mWebProduct.MainImagePreview, cancellationToken);
      mThumbnailSupplyTaskMonitor.AttachTo(task).CaptureContext()
      .OnError(ex =>
      {
        // Any error marks the thumbnail Failed; the exception is not logged here.
        this.PreviewThumbnailStatus = ImageStatus.Failed;
        return;
      })
      .WhenDone(result =>
      {
        BitmapSource thumb = result.Image;
        // A completed result with no image also counts as Failed; only a non-null image is stored
        // and marked Loaded.
        if(thumb == null)
        {
          this.PreviewThumbnailStatus = ImageStatus.Failed;
        }
        else
        {
          this.PreviewThumbnail = thumb;
          this.PreviewThumbnailStatus = ImageStatus.Loaded;
        }
      });
    }

    void CancelAnyUnfinishedThumbnailLoading()
    {
      // Does nothing when no request was started; otherwise it cancels with default options and
      // drops the reference.
      if(mThumbnailSupplyTaskMonitor != null)
      {
        mThumbnailSupplyTaskMonitor.CancelTask(TaskMonitorCancellationOptions.None);
        mThumbnailSupplyTaskMonitor = null;
      }
    }
    #endregion
  }
}
