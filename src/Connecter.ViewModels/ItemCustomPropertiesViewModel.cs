/*
 * Shows the properties that apply to every item: starred and hidden flags, an editable
 * description, tags, preview counts, product-file status and rating. ShowItemProperties adds plain
 * text lines to the shared property list and sets bindable properties; the product-file status
 * arrives later through a TaskMonitor and is added as its own line. The description moves between
 * Add, Display and Edit modes through commands, and saving writes through the items manager,
 * putting back the stored text if that fails. Tag entries are child view models that listen to
 * their tag's events, so they are disposed whenever the tag list is rebuilt.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel.Composition;
using Connecter.Model;
using System.Collections.Generic;
using Connecter.Model.Web;
using Connecter.Services;
using sybelio.Diagnostics;
using Connecter.Composition;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using Point = System.Drawing.Point;

namespace Connecter.ViewModels
{
 [ExportViewModel("ItemCustomPropertiesViewModel")]
 [Export(typeof(IItemPropertiesViewModel))]
 [PartCreationPolicy(CreationPolicy.Shared)]
 internal class ItemCustomPropertiesViewModel : ItemPropertiesViewModelBase
 {
  private readonly ITagsManager mTagsManager;
  private readonly IItemsManager mItemsManager;
  private readonly IDCWebProductsManager mWebProductsManager;
  private readonly ICurrentStateService mCurrentStateService;
  private readonly IMessageDialog mMessageDialog;
  private readonly IItemRatingDisplayDataProvider mItemRatingDisplayDataProvider;
  /// <summary>
  /// Tracks the pending product-file status request; it is replaced on every refresh and cancelled
  /// together with its continuations before that.
  /// </summary>
  private TaskMonitor<ProductFileStatus> mItemWebProductFileStatusMonitor;
  private bool mIsItemHidden;
  private bool mIsItemStarred;
  private bool mIsItemTagged;
  private string mItemDescription;
  private ItemDescriptionMode mItemDescriptionMode;
  internal IIconsProvider TagIconsProvider { get; private set; }
  /// <summary>
  /// Each entry subscribes to its tag's PropertyChanged event, which is why ClearTagViewModels
  /// disposes every entry before clearing.
  /// </summary>
  protected readonly ObservableCollectionEx<TagInfoViewModel> mTags;
  private readonly ListCollectionView mTagsCollectionView;
  private ItemRatingIconInfo mItemRatingIconInfo;
  private readonly DelegateCommand mEditItemDescriptionCommand;
  private readonly DelegateCommand mAddItemDescriptionCommand;
  private readonly DelegateCommand mSaveItemDescriptionCommand;
  private DelegateCommand mCancelEditDescriptionCommand;

  internal IDispatcherService DispatcherService => mDispatcherService;
  internal ICurrentStateService CurrentStateService => mCurrentStateService;
  public override string Title => "CUSTOM PROPERTIES";
  public override string PropertiesCategory => ItemPropertiesCategories.CustomItemProperties;

  public bool IsItemHidden
  {
   get { return mIsItemHidden; }
   private set
   {
    if (mIsItemHidden == value)
    {
     return;
    }

    mIsItemHidden = value;
    OnPropertyChanged(nameof(IsItemHidden));
   }
  }

  public bool IsItemStarred
  {
   get { return mIsItemStarred; }
   private set
   {
    if (mIsItemStarred == value)
    {
     return;
    }

    mIsItemStarred = value;
    OnPropertyChanged(nameof(IsItemStarred));
   }
  }

  public bool IsItemTagged
  {
   get { return mIsItemTagged; }
   set
   {
    if (mIsItemTagged == value)
    {
     return;
    }

    mIsItemTagged = value;
    OnPropertyChanged(nameof(IsItemTagged));
   }
  }

  public string ItemDescription
  {
   get { return mItemDescription; }
   set
   {
    // string.Equals compares ordinally and accepts null, so setting null over null raises no
    // change.
    if (string.Equals(mItemDescription, value))
    {
     return;
    }

    mItemDescription = value;
    OnPropertyChanged(nameof(ItemDescription));
   }
  }

  public ItemDescriptionMode ItemDescriptionMode
  {
   get { return mItemDescriptionMode; }
   set
   {
    if (mItemDescriptionMode == value)
    {
     return;
    }

    mItemDescriptionMode = value;
    OnPropertyChanged(nameof(ItemDescriptionMode));
   }
  }

  public ICollectionView Tags => mTagsCollectionView;

  public ItemRatingIconInfo ItemRatingIconInfo
  {
   get { return mItemRatingIconInfo; }
   private set
   {
    if (mItemRatingIconInfo == value)
    {
     return;
    }

    mItemRatingIconInfo = value;
    OnPropertyChanged(nameof(ItemRatingIconInfo));
   }
  }

  public System.Windows.Input.ICommand EditItemDescriptionCommand => mEditItemDescriptionCommand;

  /// <summary>
  /// The Edit and Add commands do the same thing: switch to Edit mode, and only while an item is
  /// shown.
  /// </summary>
  private void EditItemDescriptionAction()
  {
   if (Item == null) return;
   ItemDescriptionMode = ItemDescriptionMode.Edit;
  }

  private bool CanEditItemDescription() => true;

  public System.Windows.Input.ICommand AddItemDescriptionCommand => mAddItemDescriptionCommand;

  private void AddItemDescriptionAction()
  {
   if (Item == null) return;
   ItemDescriptionMode = ItemDescriptionMode.Edit;
  }

  private bool CanAddItemDescription() => true;

  public System.Windows.Input.ICommand SaveItemDescriptionCommand => mSaveItemDescriptionCommand;

  private void SaveItemDescriptionAction()
  {
   // Saving reads the text already bound to ItemDescription, not a value passed by the view.
   if (Item == null) return;
   SetItemDescription(Item);
  }

  private bool CanSaveItemDescription() => true;

  public System.Windows.Input.ICommand CancelEditDescriptionCommand => mCancelEditDescriptionCommand;

  /// <summary>
  /// Cancelling throws away the edited text by reloading the description and mode from the item.
  /// </summary>
  private void CancelEditDescriptionAction() => ShowDescriptionProperty(Item);

  private bool CanCancelEditDescription() => true;

  [ImportingConstructor]
  public ItemCustomPropertiesViewModel(IDispatcherService dispatcherService,
             IItemsManager itemsManager,
             IMessageDialog messageDialog,
             IDCWebProductsManager webProductsManager,
             ICurrentStateService currentStateService,
             ITagsManager tagsManager,
             IIconsProvider tagIconsProvider,
             IItemRatingDisplayDataProvider itemRatingDisplayDataProvider)
   : base(dispatcherService)
  {
   mItemsManager = itemsManager;
   mWebProductsManager = webProductsManager;
   mMessageDialog = messageDialog;
   mCurrentStateService = currentStateService;
   mTagsManager = tagsManager;
   TagIconsProvider = tagIconsProvider;
   mItemRatingDisplayDataProvider = itemRatingDisplayDataProvider;

   // The rating starts as Empty rather than null, so it holds a value before any item is shown.
   mItemRatingIconInfo = ItemRatingIconInfo.Empty;
   mTags = new ObservableCollectionEx<TagInfoViewModel>();
   mTagsCollectionView = new ListCollectionView(mTags);
   mEditItemDescriptionCommand = new DelegateCommand(EditItemDescriptionAction, CanEditItemDescription);
   mAddItemDescriptionCommand = new DelegateCommand(AddItemDescriptionAction, CanAddItemDescription);
   mSaveItemDescriptionCommand = new DelegateCommand(SaveItemDescriptionAction, CanSaveItemDescription);
   mCancelEditDescriptionCommand = new DelegateCommand(CancelEditDescriptionAction, CanCancelEditDescription);
  }

  protected override void ResetState()
  {
   IsItemHidden = false;
   IsItemStarred = false;
   IsItemTagged = false;
   ItemDescription = string.Empty;
   ItemDescriptionMode = ItemDescriptionMode.Add;
   ItemRatingIconInfo = ItemRatingIconInfo.Empty;
   ClearTagViewModels();
  }

  protected override bool CanShowItemProperties(IBaseItem item)
  {
   // Custom properties apply to every item type, so this panel accepts any selected item.
   return true;
  }

  protected override void ShowItemProperties()
  {
   // This clear is needed because the change handler calls this method directly, without the base
   // clear; without it the lines would duplicate.
   mProperties.Clear();

   if (Item == null)
   {
    return;
   }

   IsItemStarred = Item.IsStarred;
   IsItemHidden = Item.IsHidden;
   ShowDescriptionProperty(Item);
   ShowTagsProperty(Item);
   ShowNativePreviewsProperty(Item);
   ShowCustomPreviewsProperty(Item);
   // The status line is added only when the async request completes, so it appears after the two
   // preview lines.
   ShowProductFileStatusProperty(Item);
   ShowItemRatingProperty(Item);
  }

  private void ClearTagViewModels()
  {
   foreach (var tag in mTags)
   {
    tag.Dispose();
   }

   mTags.Clear();
  }

  private void ShowItemRatingProperty(IBaseItem item)
  {
   // No rating maps straight to Empty, without asking the display data provider.
   if (item.ItemRating == ItemRating.None)
   {
    ItemRatingIconInfo = ItemRatingIconInfo.Empty;
    return;
   }

   var iconData = mItemRatingDisplayDataProvider.GetIconData(item.ItemRating);
   ItemRatingIconInfo = ItemRatingIconInfo.FromDisplayData(iconData);
  }

  private void ShowTagsProperty(IBaseItem item)
  {
   ClearTagViewModels();
   var tags = item.GetTags();
   IsItemTagged = tags.Any();
   // The last entry is marked only inside this check, because Last would throw on an empty list.
   if (IsItemTagged)
   {
    foreach (var tag in tags)
    {
     mTags.Add(new TagInfoViewModel(this, tag));
    }

    mTags.Last().IsLast = true;
   }
  }

  private void ShowNativePreviewsProperty(IBaseItem item)
  {
   mProperties.Add($"Native previews: {(item.NativePreview != null ? "YES" : "NO")}");
  }

  private void ShowCustomPreviewsProperty(IBaseItem item)
  {
   mProperties.Add($"Custom previews: {item.CustomPreviewsCount}");
  }

  private void ShowDescriptionProperty(IBaseItem item)
  {
   // A null or empty description shows the Add state with an empty string; any other text shows
   // the Display state with that text.
   if (string.IsNullOrEmpty(item.Description))
   {
    ItemDescriptionMode = ItemDescriptionMode.Add;
    ItemDescription = string.Empty;
   }
   else
   {
    ItemDescriptionMode = ItemDescriptionMode.Display;
    ItemDescription = item.Description;
   }
  }

  private void ShowProductFileStatusProperty(IBaseItem item)
  {
   // Cancelling the earlier request first stops an older status from landing on the newly shown
   // item.
   CancelGetItemWebProductFile();

   mItemWebProductFileStatusMonitor = new TaskMonitor<ProductFileStatus>();
   var task = mWebProductsManager.GetProductFileStatusAsync(item.FilePath.FullPath, mItemWebProductFileStatusMonitor.CancellationToken);
   mItemWebProductFileStatusMonitor.AttachTo(task)
    .CaptureContext()
    .OnError(ex => Log.Error(ex, "Error while getting item product file status"))
    .WhenDone(status => ShowPartOfAProductFileProperty(status));
  }

  /// <summary>
  /// Maps the status to text: Matched gives "YES", UserAdded gives "YES (Custom added)", and every
  /// other value gives "NO".
  /// </summary>
  private void ShowPartOfAProductFileProperty(ProductFileStatus status)
  {
   string fileStatusStr = "NO";
   if (status == ProductFileStatus.Matched)
   {
    fileStatusStr = "YES";
   }
   else if (status == ProductFileStatus.UserAdded)
   {
    fileStatusStr = "YES (Custom added)";
   }

   // Any existing product line, matched by prefix without regard to case, is removed first, so
   // there is only ever one such line.
   string propertyStr = mProperties.FirstOrDefault(s => s.StartsWith("Part of a product:", StringComparison.OrdinalIgnoreCase));
   if (propertyStr != null)
   {
    mProperties.Remove(propertyStr);
   }

   mProperties.Add($"Part of a product: {fileStatusStr}");
  }

  private void CancelGetItemWebProductFile()
  {
   if (mItemWebProductFileStatusMonitor != null)
   {
    mItemWebProductFileStatusMonitor.CancelTask(TaskMonitorCancellationOptions.CancelContinuations);
    mItemWebProductFileStatusMonitor = null;
   }
  }

  private void SetItemDescription(IBaseItem item)
  {
   // The mode changes before the asynchronous write, so the view leaves Edit at once; saving empty
   // text goes back to Add.
   if (string.IsNullOrEmpty(ItemDescription))
   {
    ItemDescriptionMode = ItemDescriptionMode.Add;
   }
   else
   {
    ItemDescriptionMode = ItemDescriptionMode.Display;
   }

   mItemsManager.SetItemDescriptionAsync(item, ItemDescription)
    .CaptureContext()
    .OnError(ex =>
      {
       Log.Error(ex, "Error while trying to set description for item {0}", item.FilePath);
       // The error dialog and the revert apply only while the failed item is still the one shown;
       // otherwise the error is only logged.
       if (Item == null || !Item.Equals(item))
       {
        return;
       }
       mMessageDialog.ShowError(ex, "Could not set item description.\nSomething went wrong ...");
       // Puts back the item's stored description in place of the text that failed to save.
       ItemDescription = item.Description;
      }
     );
  }

  protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
   base.OnItemPropertyChanged(sender, e);
   // Edit mode and the typed text are captured first, because ShowItemProperties resets both from
   // the item and would otherwise throw away an edit in progress on any item change.
   bool isEditingDescription = ItemDescriptionMode == ItemDescriptionMode.Edit;
   string editedDescription = ItemDescription;
   ShowItemProperties();
   // The edit is restored only if an item is still shown after the refresh.
   if (isEditingDescription && Item != null)
   {
    ItemDescriptionMode = ItemDescriptionMode.Edit;
    ItemDescription = editedDescription;
   }
  }
 }

 /// <summary>
 /// One tag entry in the custom properties panel; it shows the tag's name and icon and selects that
 /// tag when its command runs.
 /// </summary>
 internal class TagInfoViewModel : BaseViewModel
 {
  private readonly ItemCustomPropertiesViewModel mParent;
  private readonly ITag mTag;
  private Geometry mIcon;
  private SolidColorBrush mIconBrush;
  private bool mIsLast;
  private DelegateCommand mSelectTagCommand;
  public string DisplayName => mTag.Name;

  public Geometry Icon
  {
   get { return mIcon; }
   set
   {
    mIcon = value;
    OnPropertyChanged(nameof(Icon));
   }
  }

  public SolidColorBrush IconBrush
  {
   get { return mIconBrush; }
   set
   {
    mIconBrush = value;
    OnPropertyChanged(nameof(IconBrush));
   }
  }

  public bool IsLast
  {
   get { return mIsLast; }
   set
   {
    if (mIsLast == value)
    {
     return;
    }

    mIsLast = value;
    OnPropertyChanged(nameof(IsLast));
   }
  }

  public System.Windows.Input.ICommand SelectTagCommand => mSelectTagCommand;

  private void SelectTagAction()
  {
   mParent.CurrentStateService.TagsSelection.SetSelectedTags(new[] { mTag });
  }

  [ImportingConstructor]
  public TagInfoViewModel(ItemCustomPropertiesViewModel parent, ITag tag)
  {
   mParent = parent;
   mTag = tag;
   mSelectTagCommand = new DelegateCommand(SelectTagAction);
   // The handler stays attached until OnDispose, so the entry must be disposed to detach it from
   // the tag.
   mTag.PropertyChanged += OnTagPropertyChangedEventHandler;
   SyncDisplayDataWithTag();
  }

  private void SyncDisplayDataWithTag()
  {
   // Icon geometry and brush are resolved through the parent's icon provider instead of being read
   // from the tag directly.
   var displayData = mParent.TagIconsProvider.ResolveDisplayData(mTag);
   Icon = displayData.IconGeometry;
   IconBrush = displayData.IconBrush;
  }

  private void OnTagPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
  {
   // Tag events are pushed to the dispatcher when the system is idle; a display data change
   // updates the icon, and a name change only raises DisplayName.
   if (e.PropertyName == nameof(ITag.DisplayData))
   {
    mParent.DispatcherService.WhenSystemIdle(() => SyncDisplayDataWithTag());
    return;
   }
   if (e.PropertyName == nameof(ITag.Name))
   {
    mParent.DispatcherService.WhenSystemIdle(() => OnPropertyChanged(nameof(DisplayName)));
   }
  }

  protected override void OnDispose()
  {
   base.OnDispose();
   mTag.PropertyChanged -= OnTagPropertyChangedEventHandler;
  }
 }
}
