/*
 * Shows image details for the selected item, but only when the type system classes it as an image.
 * The image files manager fetches the file's info asynchronously, and on success the shared
 * property list is rewritten with dimensions, aspect, resolution and bit depth, and a keyword list
 * is rebuilt. Each new request first cancels the one before it, so a late result for an earlier
 * item is not written over the current one. Each keyword entry calls back through its parent's
 * current state service to start a search across all folders.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Linq;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
 [PartCreationPolicy(CreationPolicy.Shared)]
 [Export(typeof(IItemPropertiesViewModel))]
 [ExportViewModel("ImageItemPropertiesViewModel")]
 internal class ImageItemPropertiesViewModel : ItemPropertiesViewModelBase
 {
  private readonly IImageFilesManager mImageFilesManager;
  private readonly IItemTypeSystem mTypeSystem;
  private readonly ICurrentStateService mCurrentStateService;
  /// <summary>
  /// Token source for the image info request in flight; a new one is made for each request and it
  /// is set to null once cancelled.
  /// </summary>
  private CancellationTokenSource mImageFileInfoCancellation;
  protected readonly ObservableCollectionEx<KeywordsInfoViewModel> mKeywords;
  private readonly ListCollectionView mKeywordsCollectionView;

  internal ICurrentStateService CurrentStateService => mCurrentStateService;

  public override string Title => "IMAGE";

  public override string PropertiesCategory => ItemPropertiesCategories.ImageItemProperties;

  public ICollectionView Keywords => mKeywordsCollectionView;

  [ImportingConstructor]
  internal ImageItemPropertiesViewModel(IDispatcherService dispatcherService,
                     IImageFilesManager imageFilesManager,
                     ICurrentStateService currentStateService,
                     IItemTypeSystem typeSystem)
   : base(dispatcherService)
  {
   mImageFilesManager = imageFilesManager;
   mTypeSystem = typeSystem;
   mCurrentStateService = currentStateService;
   mKeywords = new ObservableCollectionEx<KeywordsInfoViewModel>();
   mKeywordsCollectionView = new ListCollectionView(mKeywords);
  }

  protected override void ResetState()
  {
   // Resetting writes placeholder lines rather than leaving the list empty, so the panel reads
   // "Dimensions 0 x 0 px", aspect 0 and no keywords.
   ShowProperties(0, 0, 0f, 0f, 0, new List<string>());
   // Cancels the pending request, whose token also goes to its continuation, so a slow result
   // cannot replace the reset values.
   CancelGetImageFileInfo();
  }

  private void ClearKeywordsViewModels()
  {
   mKeywords.Clear();
  }

  protected override bool CanShowItemProperties(IBaseItem item)
  {
   return mTypeSystem.IsImage(item);
  }

  protected override void ShowItemProperties()
  {
   if (Item == null)
   {
    ResetState();
    return;
   }

   // Cancellation happens before the image check, so switching to a non-image item also stops the
   // earlier load.
   CancelGetImageFileInfo();

   if (!mTypeSystem.IsImage(Item))
   {
    return;
   }

   mImageFileInfoCancellation = new CancellationTokenSource();
   var ct = mImageFileInfoCancellation.Token;

   // Failures are only logged; on failure or cancellation the list keeps whatever it already held.
   mImageFilesManager
    .GetImageFileInfoAsync(Item, ct)
    .CaptureContext(ct)
    .OnError(ex => Log.Error(ex, "Error while getting image file info for {0}", Item.FilePath))
    .WhenDone(result => { if (result.IsSuccessful) ShowProperties(result.ImageFileInfo); });
  }

  protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
   base.OnItemPropertyChanged(sender, e);
   // Only a change of the file path reloads the image info; other item property changes are
   // ignored here.
   if (e.PropertyName == nameof(Item.FilePath))
   {
    ShowItemProperties();
   }
  }

  protected override void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
   base.OnFileDescriptionPropertyChanged(sender, e);
   // Any change on the file description reloads, whatever property changed.
   ShowItemProperties();
  }

  private void ShowProperties(ImageInfo imageFileInfo)
  {
   ShowProperties(imageFileInfo.Width, imageFileInfo.Height, imageFileInfo.HorizontalResolution, imageFileInfo.VerticalResolution, imageFileInfo.BitsPerPixel, imageFileInfo.Keywords);
  }

  private void ShowProperties(int width, int height, float dpiX, float dpiY, int bpp, IEnumerable<string> keywords)
  {
   mProperties.Clear();
   // Aspect stays 0 when either side is zero, which avoids dividing by zero; for example 1920 x
   // 1080 gives 1920 / 1080.0 = 1.777….
   var aspect = 0.0;
   if (width > 0 && height > 0)
   {
    aspect = (width / (double)height);
   }

   string title = $"Dimensions {width} x {height} px";
   string dpiProperty = $"Resolution: {dpiX} x {dpiY} dpi";
   string bppProperty = $"Bit depth: {bpp}";
   // The aspect is formatted with the invariant culture, so it always uses a dot, while the dpi
   // values use the current culture through interpolation.
   string aspectProperty = $"Image aspect: {aspect.ToString(CultureInfo.InvariantCulture)}";

   mProperties.Add(title);
   mProperties.Add(aspectProperty);
   mProperties.Add(dpiProperty);
   mProperties.Add(bppProperty);

   // The keywords are copied to an array so ShowKeywordsProperty can index them and read their
   // count.
   ShowKeywordsProperty(keywords.ToArray());
  }

  private void ShowKeywordsProperty(IReadOnlyList<string> keywords)
  {
   ClearKeywordsViewModels();
   if (keywords.Any())
   {
    // Only the first keyword gets a left margin of 62; IsLast marks the final entry, so a single
    // keyword is both first and last.
    mKeywords.Add(new KeywordsInfoViewModel(this, keywords[0], new Thickness(62, 0, 0, 0), isLast: keywords.Count == 1));
    for (int i = 1; i < keywords.Count; i++)
    {
     mKeywords.Add(new KeywordsInfoViewModel(this, keywords[i], new Thickness(0, 0, 0, 0), isLast: i == keywords.Count - 1));
    }
   }
  }

  /// <summary>
  /// Safe to call repeatedly, because after the first call the field is null and nothing happens.
  /// </summary>
  private void CancelGetImageFileInfo()
  {
   if (mImageFileInfoCancellation != null)
   {
    mImageFileInfoCancellation.Cancel();
    mImageFileInfoCancellation = null;
   }
  }
 }

 /// <summary>
 /// One keyword entry in the image panel; its command is always enabled and enters search mode for
 /// this keyword in all folders.
 /// </summary>
 internal class KeywordsInfoViewModel : BaseViewModel
 {
  private readonly ImageItemPropertiesViewModel mParent;
  private DelegateCommand mSelectKeywordCommand;
  public string Keyword { get; set; }
  public bool IsLast { get; private set; }
  public Thickness ButtonMargin { get; private set; }

  public System.Windows.Input.ICommand SelectKeywordCommand => mSelectKeywordCommand;

  private void SelectKeywordAction()
  {
   mParent.CurrentStateService.EnterItemsSearchMode(Keyword, ItemsSupplyMode.SearchInAllFolders);
  }

  private bool CanSelectKeyword()
  {
   return true;
  }

  /// <summary>
  /// The parent creates these entries directly with new, passing itself so the command can reach
  /// its current state service.
  /// </summary>
  [ImportingConstructor]
  public KeywordsInfoViewModel(ImageItemPropertiesViewModel parent, string keyword, Thickness buttonMargin, bool isLast)
  {
   mParent = parent;
   Keyword = keyword;
   ButtonMargin = buttonMargin;
   IsLast = isLast;
   mSelectKeywordCommand = new DelegateCommand(SelectKeywordAction, CanSelectKeyword);
  }
 }
}
